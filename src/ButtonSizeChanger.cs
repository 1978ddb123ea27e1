using UnityEngine;

/// <summary>
/// Verkleinert einen Button und stellt die Größe wieder her
/// </summary>
public class ButtonSizeChanger : MonoBehaviour {

	/// <summary>
	/// Verkleinerungsfaktor
	/// </summary>
	public float reduction_ratio = 0.85f;

	/// <summary>
	/// Ursprüngliche Skalierung
	/// </summary>
	Vector3 old_dimesion = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// Ob der Button verkleinert ist
	/// </summary>
	bool reduced;

	/// <summary>
	/// Button verkleinern
	/// </summary>
	public void reducer()
	{
		// Saved only while not reduced, so a second reducer call keeps the original size.
		if (!this.reduced) this.old_dimesion = this.GetComponent<RectTransform>().localScale;
		this.reduced = true;
		// Only the x scale is used, so all three axes become equal.
		float size = this.reduction_ratio * this.old_dimesion.x;
		this.GetComponent<RectTransform>().localScale = new Vector3(size, size, size);
	}

	/// <summary>
	/// Ursprüngliche Größe wiederherstellen
	/// </summary>
	public void enlarger()
	{
		this.GetComponent<RectTransform>().localScale = this.old_dimesion;
		this.reduced = false;
	}
}
