/// <summary>
/// The object a battle item fights for (a unit, a building weapon); it dies with the item.
/// </summary>
public interface IBattleObject
{
	long UserId { get; }

	void Die();
}
