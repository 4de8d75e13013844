/*
 * Read-only snapshot of one ship's type, position, direction, base speed, effect and trail, built
 * by Ship.ShipInfo and consumed by the Ship constructor, enforcing the ship's centre-line rule.
 */
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using System;
using System.Collections.Generic;

namespace Dalrovo.Zoing.GameUI
{
	public class ShipInfo
	{
		public ShipInfo(ShipType shipType, Direction direction, double x, double y, double speed, CollisionEffectInfo collisionEffect,
			IEnumerable<Point> tail, TimeSpan tailLength)
		{
			// Validating here makes a bad snapshot fail when built, e.g. a North ship at x = 3.4.
			if(direction == Direction.North || direction == Direction.South) {
				if(Ship.GetFraction(x) != 0.5) {
					throw new ArgumentOutOfRangeException(nameof(x), "For a North or South Ship, the x coordinate must be in the middle of a square.");
				}
			}
			if (direction == Direction.East || direction == Direction.West) {
				if(Ship.GetFraction(y) != 0.5d) {
					throw new ArgumentOutOfRangeException(nameof(y), "For an East or West Ship, the y coordinate must be in the middle of a square.");
				}
			}
			ShipType = shipType;
			GridX = x;
			GridY = y;
			Direction = direction;
			Speed = speed;
			CollisionEffect = collisionEffect;
			Tail = tail;
			TailLength = tailLength;
		}

		/// <summary>
		/// Defaults: no effect, an empty trail so the new ship keeps its seeded one, and a
		/// half-second tail of 30 entries.
		/// </summary>
		public ShipInfo(ShipType shipType, Direction direction, double gridX, double gridY, double speed) : 
			this(shipType, direction, gridX, gridY, speed,
			new CollisionEffectInfo(), new Point[0], TimeSpan.FromSeconds(0.5d))
		{
		}

		public ShipType ShipType
		{
			get;
		}

		public double GridX
		{
			get;
		}

		public double GridY
		{
			get;
		}

		public Direction Direction
		{
			get;
		}

		public double Speed
		{
			get;
		}

		public CollisionEffectInfo CollisionEffect
		{
			get;
		}

		public IEnumerable<Point> Tail
		{
			get;
		}

		public TimeSpan TailLength
		{
			get;
		}

		public override string ToString()
		{
			// R format prints doubles so they round-trip exactly; the trail is left out.
			return $"({ShipType}, {Direction}, ({GridX:R}, {GridY:R}), {Speed:R}, ({CollisionEffect}))";
		}
	}
}
