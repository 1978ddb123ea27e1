using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tiles over the rectangle of a move, widened by GRID_EXTENSION, for finding a way (A*) around the
/// obstacles on the map: bases, solid map objects and fleets, and the single units of the fleets in
/// includeUnits, leaving out everything in exclude.
/// </summary>
public class Grid {

	public class GridOptions {
		/// <summary>
		/// Fleets whose units are obstacles one by one.
		/// </summary>
		public Fleet[] includeUnits = new Fleet[0];
		/// <summary>
		/// Objects that are no obstacle, e.g. the mover, its fleet, the base a unit leaves.
		/// </summary>
		public object[] exclude = new object[0];
		/// <summary>
		/// A blocked target moves to the nearest free tile; without it a blocked target has no way.
		/// </summary>
		public bool ChangeTarget;
		/// <summary>
		/// Half the side of a tile.
		/// </summary>
		public int TileRadius = 1;
	}

	private class Obstacle {
		public float x;
		public float y;
		public float radius;
	}

	private GridOptions options;
	private List<Obstacle> obstacles = new List<Obstacle>();
	private float tileSize;
	private float left;
	private float bottom;
	private int width;
	private int height;

	public Grid(Point from, Point to, GridOptions options) {
		this.options = options;
		tileSize = Math.Max(options.TileRadius, 1) * 2;
		float extension = ServerConfig.GRID_EXTENSION;
		left = Math.Min(from.x, to.x) - extension;
		bottom = Math.Min(from.y, to.y) - extension;
		width = (int)Math.Ceiling((Math.Max(from.x, to.x) + extension - left) / tileSize) + 1;
		height = (int)Math.Ceiling((Math.Max(from.y, to.y) + extension - bottom) / tileSize) + 1;

		int baseRadius = ServerConfig.BASE_RADIUS;
		foreach (Base b in Root.I.Game.BaseManager.Bases) {
			if (b != null) {
				add(b, b.transform.position, baseRadius);
			}
		}
		foreach (MapObject mapObject in Root.I.Game.MapObjectManager.MapObejcts) {
			if (mapObject != null && mapObject.Solid) {
				add(mapObject, mapObject.transform.position, mapObject.Radius);
			}
		}
		foreach (Fleet fleet in Root.I.Game.FleetManager.Fleets) {
			if (fleet != null) {
				add(fleet, fleet.transform.position, fleet.Radius);
			}
		}
		foreach (Fleet fleet in options.includeUnits) {
			if (fleet == null) {
				continue;
			}
			lock (fleet.Units) {
				foreach (Unit unit in fleet.Units) {
					if (unit != null) {
						add(unit, unit.transform.position, unit.Radius);
					}
				}
			}
		}
	}

	private void add(object obj, Vector3 position, float radius) {
		if (Array.IndexOf(options.exclude, obj) < 0) {
			obstacles.Add(new Obstacle() { x = position.x, y = position.z, radius = radius });
		}
	}

	/// <summary>
	/// Forgets the obstacles.
	/// </summary>
	public void Clear() {
		obstacles.Clear();
	}

	/// <summary>
	/// The tiles (grid coordinates) of a shortest way from the tile of from to the tile of to on which
	/// radius stays clear of every obstacle, or null when there is none. A way may start inside an
	/// obstacle's clearance, but only to leave it.
	/// </summary>
	public Point[] Path(Point from, Point to, float radius) {
		// How far each tile centre reaches into the clearance of an obstacle; free when 0.
		float[] depth = new float[width * height];
		foreach (Obstacle o in obstacles) {
			float reach = o.radius + radius;
			int x1 = Math.Min(tileX(o.x + reach), width - 1);
			int y1 = Math.Min(tileY(o.y + reach), height - 1);
			for (int tx = Math.Max(tileX(o.x - reach), 0); tx <= x1; tx++) {
				for (int ty = Math.Max(tileY(o.y - reach), 0); ty <= y1; ty++) {
					float dx = left + (tx + 0.5f) * tileSize - o.x;
					float dy = bottom + (ty + 0.5f) * tileSize - o.y;
					float d = reach - (float)Math.Sqrt(dx * dx + dy * dy);
					if (d > depth[ty * width + tx]) {
						depth[ty * width + tx] = d;
					}
				}
			}
		}

		int start = index(from);
		int goal = index(to);
		if (depth[goal] > 0) {
			if (!options.ChangeTarget) {
				return null;
			}
			goal = nearestFree(depth, goal);
			if (goal < 0) {
				return null;
			}
		}

		float[] cost = new float[depth.Length];
		int[] previous = new int[depth.Length];
		bool[] closed = new bool[depth.Length];
		for (int i = 0; i < depth.Length; i++) {
			cost[i] = float.MaxValue;
			previous[i] = -1;
		}
		PriorityQueue<int, float> open = new PriorityQueue<int, float>();
		cost[start] = 0;
		open.Enqueue(start, estimate(start, goal));
		while (open.Count > 0) {
			int current = open.Dequeue();
			if (current == goal) {
				return trace(previous, goal);
			}
			if (closed[current]) {
				continue;
			}
			closed[current] = true;
			int cx = current % width;
			int cy = current / width;
			for (int dx = -1; dx <= 1; dx++) {
				for (int dy = -1; dy <= 1; dy++) {
					int nx = cx + dx;
					int ny = cy + dy;
					if ((dx == 0 && dy == 0) || nx < 0 || ny < 0 || nx >= width || ny >= height) {
						continue;
					}
					int next = ny * width + nx;
					bool diagonal = dx != 0 && dy != 0;
					// A diagonal step needs both tiles beside it, so it cuts no corner of an obstacle.
					if (!passable(depth, current, next) || (diagonal && (!passable(depth, current, cy * width + nx) || !passable(depth, current, ny * width + cx)))) {
						continue;
					}
					float c = cost[current] + (diagonal ? 1.41421356f : 1f);
					if (c < cost[next]) {
						cost[next] = c;
						previous[next] = current;
						open.Enqueue(next, c + estimate(next, goal));
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Map positions (y = 0) of the tile centres; the first becomes from, the last becomes to when it
	/// is to's tile or force is set (a changed target keeps its tile centre).
	/// </summary>
	public Vector3[] Translate(Point[] path, Point from, Point to, bool force) {
		Vector3[] result = new Vector3[path.Length];
		for (int i = 0; i < path.Length; i++) {
			result[i] = new Vector3(left + (path[i].x + 0.5f) * tileSize, 0, bottom + (path[i].y + 0.5f) * tileSize);
		}
		if (path.Length > 0) {
			result[0] = new Vector3(from.x, 0, from.y);
			int goal = index(to);
			if (force || path[path.Length - 1] == new Point(goal % width, goal / width)) {
				result[path.Length - 1] = new Vector3(to.x, 0, to.y);
			}
		}
		return result;
	}

	/// <summary>
	/// Free tiles can always be entered; a blocked tile only from a deeper one, on the way out.
	/// </summary>
	private bool passable(float[] depth, int from, int to) {
		return depth[to] <= 0 || depth[to] < depth[from];
	}

	private int nearestFree(float[] depth, int goal) {
		int best = -1;
		float bestDistance = float.MaxValue;
		for (int i = 0; i < depth.Length; i++) {
			if (depth[i] <= 0) {
				float dx = i % width - goal % width;
				float dy = i / width - goal / width;
				if (dx * dx + dy * dy < bestDistance) {
					bestDistance = dx * dx + dy * dy;
					best = i;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Octile distance in tiles, which never overestimates with diagonal steps.
	/// </summary>
	private float estimate(int from, int to) {
		int dx = Math.Abs(from % width - to % width);
		int dy = Math.Abs(from / width - to / width);
		return Math.Max(dx, dy) + 0.41421356f * Math.Min(dx, dy);
	}

	private Point[] trace(int[] previous, int goal) {
		List<Point> path = new List<Point>();
		for (int i = goal; i >= 0; i = previous[i]) {
			path.Add(new Point(i % width, i / width));
		}
		path.Reverse();
		return path.ToArray();
	}

	private int tileX(float x) {
		return (int)Math.Floor((x - left) / tileSize);
	}

	private int tileY(float y) {
		return (int)Math.Floor((y - bottom) / tileSize);
	}

	private int index(Point p) {
		int tx = Math.Min(Math.Max(tileX(p.x), 0), width - 1);
		int ty = Math.Min(Math.Max(tileY(p.y), 0), height - 1);
		return ty * width + tx;
	}
}
