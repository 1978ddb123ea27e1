/// <summary>
/// Base for shop entries: subclasses set the display fields, including a numeric Order, and
/// implement Buy.
/// </summary>
public abstract class ShopItem
{
	public string Name { get; protected set; }

	public string Description { get; protected set; }

	public string Price { get; protected set; }

	public double Order { get; protected set; }

	public string CurrencyIcon { get; protected set; }

	public string Icon { get; protected set; }

	protected ShopItem()
	{
	}

	public abstract void Buy();
}
