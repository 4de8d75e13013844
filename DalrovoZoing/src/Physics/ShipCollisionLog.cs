/*
 * Keeps a rolling history of collisions, capped at a set count, for later inspection. Each logged
 * event snapshots the frame, the remaining time, the collision, and the type, direction, grid
 * position and speed of the colliding ship, its partner and every listed ship. ToString renders an
 * event as invariant-culture lines that can be compared across machines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dalrovo.MediaFramework;
using Dalrovo.Zoing.GameUI;
using System.Text;

namespace Dalrovo.Zoing.Physics
{
	internal class ShipCollisionLog
	{
		private Queue<CollisionEvent> _collisionHistory;
		private int _maxEvents;

		public ShipCollisionLog(int maxEvents)
		{
			_collisionHistory = new Queue<CollisionEvent>();
			_maxEvents = maxEvents;
		}

		public void LogCollisionEvent(int frame, double timeRemaining, IShipCollision collision, IEnumerable<Ship> ships)
		{
			_collisionHistory.Enqueue(new CollisionEvent(frame, timeRemaining, collision, ships));

			// The newest event is added first, then the oldest is dropped; with a cap of 3, the
			// fourth call removes the first event. A cap of zero or less leaves the queue empty.
			if (_collisionHistory.Count > _maxEvents)
			{
				_collisionHistory.Dequeue();
			}
		}

		public IEnumerable<CollisionEvent> CollisionEvents
		{
			get
			{
				// This exposes the live queue in oldest-first order, so logging while it is being
				// enumerated makes the enumerator throw.
				return _collisionHistory.AsEnumerable();
			}
		}

		public struct CollisionEvent
		{
			private readonly int _frame;
			private readonly double _timeRemaining;
			private readonly IShipCollision _collision;
			private readonly ShipDetails _ship;
			private readonly ShipDetails _other;
			private readonly ShipDetails[] _ships;

			public CollisionEvent(int frame, double timeRemaining, IShipCollision collision, IEnumerable<Ship> ships)
				: this()
			{
				_frame = frame;
				_timeRemaining = timeRemaining;
				_collision = collision;

				// A NoCollision has no ship, so _ship stays at its default value.
				if (collision != NoCollision.Instance)
				{
					_ship = new ShipDetails(collision.Ship);
				}

				ShipToShipCollision shipToShip = _collision as ShipToShipCollision;

				if (shipToShip != null)
				{
					// Only the first of Others is kept, and First throws if Others is empty.
					_other = new ShipDetails(shipToShip.Others.First());
				}

				_ships = ships.Select(ship => new ShipDetails(ship)).ToArray();
			}

			public override string ToString()
			{
				StringBuilder result = new StringBuilder();

				result.AppendLine("Frame: " + _frame + ", Remaining: " + _timeRemaining.ToString("R", CultureInfo.InvariantCulture));

				// An unset _other equals a default ShipDetails, so the "with" part is written only
				// when a partner ship was recorded.
				result.AppendLine(_collision.GetType().Name + (_collision == NoCollision.Instance ? string.Empty : (" " + _collision.Time + ": " + _ship.ToString() + (_other.Equals(new ShipDetails()) ? string.Empty : (" with " +_other.ToString())))));

				foreach (ShipDetails ship in _ships)
				{
					result.AppendLine(ship.ToString());
				}

				return result.ToString();
			}

			private struct ShipDetails
			{
				private readonly ShipType _shipType;
				private readonly Direction _direction;
				private readonly double _gridX;
				private readonly double _gridY;
				private readonly double _speed;

				public ShipDetails(Ship ship)
					: this()
				{
					_shipType = ship.ShipType;
					_direction = ship.Direction;
					_gridX = ship.GridX;
					_gridY = ship.GridY;
					_speed = ship.Speed;
				}

				public override string ToString()
				{
					// The "R" format gives doubles that parse back to the same value.
					return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, ({2:R}, {3:R}), {4:R})", _shipType, _direction, _gridX, _gridY, _speed);
				}
			}
		}
	}
}
