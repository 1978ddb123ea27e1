/*
 * Base for screens whose visibility follows their GameObject; subclasses hook into OnShow, OnHide
 * and Load.
 */
using UnityEngine;

public class View : MonoBehaviour
{
	private bool active;

	public bool Active
	{
		get
		{
			return this.active;
		}
	}

	private void Start()
	{
		Application.targetFrameRate = 60;
	}

	public void Show()
	{
		// The guards use activeInHierarchy, so a view under an inactive parent counts as hidden.
		// OnShow runs before activation.
		if (!base.gameObject.activeInHierarchy)
		{
			this.OnShow();

			base.gameObject.SetActive(true);

			this.active = true;
		}
	}

	public void Hide()
	{
		if (base.gameObject.activeInHierarchy)
		{
			this.OnHide();

			base.gameObject.SetActive(false);

			this.active = false;
		}
	}

	public virtual void Load()
	{
	}

	protected virtual void OnShow()
	{
	}

	protected virtual void OnHide()
	{
	}
}
