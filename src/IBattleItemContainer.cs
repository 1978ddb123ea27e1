using UnityEngine;

/// <summary>
/// What holds battle items (a base, a fleet, a building weapon): its place, owner, fog of war item
/// and the next item to attack in it.
/// </summary>
public interface IBattleItemContainer
{
	Transform transform { get; }

	long UserId { get; }

	long FractionId { get; }

	FogOfWarItem FogOfWarItem { get; }

	BattleItem NextTarget();
}
