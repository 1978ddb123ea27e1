using UnityEngine;

/// <summary>
/// What a MovementController moves (a fleet, a unit): it receives the planned path.
/// </summary>
public interface IMovementReceiver
{
	PathFollower PathFollower { get; }

	/// <summary>
	/// Where the queued path ends, or the current position.
	/// </summary>
	Vector3 TargetPosition { get; }

	int Radius { get; }

	long UserId { get; }

	void ReceivePath(Vector3[] points);
}
