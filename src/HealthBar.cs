/*
 * Draws a value against a maximum on a progress-bar material. Each set of MaxValue, Value or
 * CountdownTimeout re-runs refresh. refresh clamps the value, shows the bar only while the value
 * is below the maximum, then colours and fills it. When the value is empty and the timeout still
 * lies ahead of server time, refresh swaps the bar for a countdown. Start builds the material that
 * refresh colours, and Update keeps the countdown text current.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	[SerializeField]
	private Color startColor = Color.white;
	[SerializeField]
	private Color midColor = Color.blue;
	[SerializeField]
	private Color endColor = Color.red;
	[SerializeField]
	private TextMesh valueLabel=null;
	[SerializeField]
	private MeshRenderer progressBar=null;
	[SerializeField]
	private Transform progressCountainer=null;
	[SerializeField]
	private TextMesh countdownLabel=null;

	[SerializeField]
	private bool rightToLeft=false;

	/// <summary>
	/// The last visibility passed to SetActive, so SetActive is called only when visibility
	/// changes.
	/// </summary>
	private bool lastactive = false;
	private Material mat = null;
	private float value = 100f;
	private float maxvalue = 100f;
	private double countdownTimeout = 0;

	public float MaxValue {
		get{ return maxvalue; }
		set { maxvalue = value;
			refresh ();
		}
	}

	public float Value {
		get{ return value; }
		set { 
			this.value = value;
			refresh ();
		}
	}

	public double CountdownTimeout {
		get{ return countdownTimeout; }
		set { 
			countdownTimeout = value;
			refresh ();
		}
	}

	private void refresh ()
	{
		// Keeps value within 0..maxvalue. For example, 150 with a maximum of 100 becomes 100,
		// which hides the bar.
		value = Mathf.Max (Mathf.Min (value, maxvalue), 0f);
		bool active = false;
		if (value < maxvalue) {
			active = true;	
		}
		if (active != lastactive) {
			gameObject.SetActive (active);
			lastactive = active;
		}
		if (mat != null) {
			float p = value / maxvalue;

			Color color = startColor;
			// Below half, the colour runs from endColor at 0 to midColor at 0.5; above half, from
			// midColor to startColor at 1. p = 0.25 gives a = 0.5, halfway between endColor and
			// midColor.
			if (p < 0.5) {
				float a = p / 0.5f;
				color = new Color (
					Mathf.Lerp (endColor.r, midColor.r, a), 
					Mathf.Lerp (endColor.g, midColor.g, a), 
					Mathf.Lerp (endColor.b, midColor.b, a)
				);
			} else {
				float a = (p - 0.5f) / 0.5f;
				color = new Color (
					Mathf.Lerp (midColor.r, startColor.r, a), 
					Mathf.Lerp (midColor.g, startColor.g, a), 
					Mathf.Lerp (midColor.b, startColor.b, a)
				);
			}

			mat.SetColor ("_Color", color);
			if (rightToLeft) {
				mat.SetFloat ("_Progress", 1f - p);
			} else {
				mat.SetFloat ("_Progress", p);
			}
		}

		if (valueLabel != null) {
			valueLabel.text = Helper.FormatNumber (Mathf.Floor (value));
		}

		bool hascountdown = value<=0f && countdownTimeout > Root.I.Backend.ServerTime;
		countdownLabel.gameObject.SetActive (hascountdown);
		progressCountainer.gameObject.SetActive (!hascountdown);
	}

	void Start ()
	{
		if (progressBar != null) {
			string shaderName = "Custom/ProgressBar";
			if (rightToLeft) {
				shaderName = "Custom/ProgressBarRTL";
			}
			// A new material per bar keeps each bar's colour and progress apart, and the texture
			// of the renderer's current material is carried over.
			mat = new Material(Shader.Find (shaderName));
			mat.SetTexture ("_MainTex", progressBar.material.GetTexture ("_MainTex"));
			progressBar.material = mat;
		}
		gameObject.SetActive (false);
		lastactive = false;
		refresh ();
	}

	void Update ()
	{
		if (value <= 0f && countdownTimeout > Root.I.Backend.ServerTime) {
			countdownLabel.text = Helper.FormatInterval (countdownTimeout - Root.I.Backend.ServerTime);
		}
	}
}
