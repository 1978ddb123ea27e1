/// <summary>
/// Finds views by GameObject name in the array passed to Load, which must be called before any
/// other method. Show and Hide act on the first match, and Toggle acts on every match. Switch hides
/// all views and then shows the match, so a target that is already visible gets OnHide and then
/// OnShow. Get returns the first view of type T or null.
/// </summary>
public class ViewManager
{
	private View[] views;

	public View[] Views
	{
		get
		{
			return this.views;
		}
	}

	public void Show(string name)
	{
		foreach (View view in this.views)
		{
			if (view.name == name)
			{
				view.Show();
				break;
			}
		}
	}

	public void Hide(string name)
	{
		foreach (View view in this.views)
		{
			if (view.name == name)
			{
				view.Hide();
				break;
			}
		}
	}

	public void Switch(string name)
	{
		foreach (View view in this.views)
		{
			view.Hide();
			if (view.name == name)
			{
				view.Show();
			}
		}
	}

	public void Toggle(string name)
	{
		foreach (View view in this.views)
		{
			if (view.name == name)
			{
				if (view.Active)
				{
					view.Hide();
				}
				else
				{
					view.Show();
				}
			}
		}
	}

	public bool IsViewActive(string name)
	{
		foreach (View view in this.views)
		{
			if (view.name == name)
			{
				return view.Active;
			}
		}
		return false;
	}

	public T Get<T>() where T : View
	{
		foreach (View view in this.views)
		{
			if (view is T)
			{
				return view as T;
			}
		}
		return null;
	}

	public void Load(View[] views)
	{
		this.views = views;
		foreach (View view in this.views)
		{
			view.Load();
		}
	}
}
