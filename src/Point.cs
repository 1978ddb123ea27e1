using System;
using UnityEngine;

/// <summary>
/// A position on the map's plane: x is the world x, y the world z. Grid also uses it for tile
/// coordinates. Points with the same coordinates are equal.
/// </summary>
public class Point {
	public float x;
	public float y;

	public Point(float x, float y) {
		this.x = x;
		this.y = y;
	}

	public Point(Vector3 position) : this(position.x, position.z) {
	}

	public static float Distance(Point a, Point b) {
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		return (float)Math.Sqrt(dx * dx + dy * dy);
	}

	/// <summary>
	/// The point at t of the way from a to b, e.g. t 0.5 gives the middle.
	/// </summary>
	public static Point Lerp(Point a, Point b, float t) {
		return new Point(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
	}

	public static Point operator -(Point a, Point b) {
		return new Point(a.x - b.x, a.y - b.y);
	}

	public static bool operator ==(Point a, Point b) {
		if (ReferenceEquals(a, b)) {
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) {
			return false;
		}
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(Point a, Point b) {
		return !(a == b);
	}

	public override bool Equals(object obj) {
		return this == obj as Point;
	}

	public override int GetHashCode() {
		return x.GetHashCode() * 31 + y.GetHashCode();
	}
}
