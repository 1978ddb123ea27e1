using UnityEngine;

/// <summary>
/// Erstellt ein Prefab zur Laufzeit 
/// </summary>
public class InstantiatePrefab : MonoBehaviour {

	/// <summary>
	/// Das zu erstellende Prefab 
	/// </summary>
	[SerializeField]
	private GameObject prefab;

	/// <summary>
	/// An diesem Objekt als Parent werden die neuen Objekte erstellt 
	/// </summary>
	[SerializeField]
	private GameObject parent;

	/// <summary>
	/// Gibt an, ob die lokalScale des neuen Objekts auf (1,1,1) gesetzt werden soll
	/// </summary>
	[SerializeField]
	private bool scaleToOne = true;

	/// <summary>
	/// Gibt an, ob der Parent gesetzt werden soll
	/// </summary>
	[SerializeField]
	private bool setParent = true;

	#region Methods

	/// <summary>
	/// Intern: Instanziiert das Prefab
	/// </summary>
	private GameObject instantiate()
	{
		if (this.prefab == null)
		{
			return null;	
		}

		// Objekt erstellen
		GameObject instance = GameObject.Instantiate(this.prefab);

		// Fehlerprüfung
		if (instance != null)
		{
			// Parent festlegen?
			if (setParent)
			{
				if (this.parent != null)
				{
					instance.transform.SetParent(this.parent.transform);
				}
				else
				{
					// Without an explicit parent the instance goes under this component's own
					// transform.
					instance.transform.SetParent(this.transform);
				}
			}

			// Skalierung anpassen?
			if (scaleToOne)
			{
				// Applied after parenting, because SetParent keeps the world scale and leaves an
				// adjusted local scale.
				instance.transform.localScale = Vector3.one;	
			}
		}

		return instance;
	}

	/// <summary>
	/// Startet die Erstellung des Prefabs
	/// </summary>
	public void Instantiate()
	{
		// The created instance is discarded. Use InstantiateAtPosition to place it.
		instantiate();
	}

    /// <summary>
    /// Startet die Erstellung des Prefabs an der angegebenen Position
    /// </summary>
    /// <param name="position">Position</param>
    public void InstantiateAtPosition(Vector3 position)
    {
        GameObject obj = instantiate();
        
        if (obj != null)
        {
            // This is a world position, so the parent chosen above does not shift it.
            obj.transform.position = position;
        }
    }

	#endregion

}
