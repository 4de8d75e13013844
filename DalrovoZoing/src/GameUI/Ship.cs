/*
 * Moves a ship along the centre line of a grid row or column, settles its hits on diagonals, walls
 * and other ships in ResolveCollision, and draws it with a trail. A CollisionEffect drives Speed,
 * CanCollide and HasDisappeared. DoTickLogic ticks that effect and appends Position to a trail
 * list trimmed to the tail length. Render draws the trail as faded, scaled copies of the graphic,
 * or uses a pre-rendered composite instead. ShipInfo snapshots this state for the constructor to
 * restore.
 */
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.Physics;
using Dalrovo.Zoing.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrovo.Zoing.GameUI
{
	[System.Diagnostics.DebuggerDisplay("{ShipInfo}")]
	public class Ship : Widget
	{
		/// <summary>
		/// Works out to 0.111 × √2, about 0.157, where 0.111 is the circle radius used for ship
		/// overlap below; it widens the band around a square's centre line in the tangential check.
		/// </summary>
		private static readonly double _TangentialCollisionThreshold = Math.Sqrt(Math.Pow(0.11100000143051147d, 2) / 2d) * 2d;

		private AudioProvider _audio;
		private IGraphicElement _graphic;
		private IGraphicElement _groupedGraphic;
		/// <summary>
		/// Recent positions, oldest first, appended by DoTickLogic; Render and RenderWithTail read
		/// its First and Last nodes, so it must not be empty.
		/// </summary>
		private LinkedList<Point> _tail;
		/// <summary>
		/// Caps the trail at TotalSeconds × 60 entries, e.g. 0.5 s keeps 30.
		/// </summary>
		private TimeSpan _tailLength;
		private bool _renderComposite;
		private Func<ShipType, double, TimeSpan, IGraphicElement> _renderedShipProvider;

		private double _speed;
		/// <summary>
		/// Not fixed per ship: SwapStates can exchange these objects between two ships.
		/// </summary>
		private CollisionEffect _collisionEffect;

		internal Ship(Action<AnimationElement> renderer, IGraphicElement graphic, ShipInfo info, bool renderComposite,
			Func<ShipType, double, TimeSpan, IGraphicElement> renderedShipProvider, AudioProvider audio) : base(renderer)
		{
			graphic.Animate();
			Initialize(graphic, info.Direction, info.GridX, info.GridY, info.Speed, info.CollisionEffect, info.ShipType, info.TailLength, audio);
			// A saved trail replaces the synthetic 31-point one from Initialize; an empty one
			// keeps it.
			if (info.Tail.Any()) {
				_tail.Clear();
				foreach (var pt in info.Tail) {
					_tail.AddLast(pt);
				}
			}
			_renderComposite = renderComposite;
			_renderedShipProvider = renderedShipProvider;
		}

		/// <summary>
		/// Leaves every field unset; only GetRenderInfo uses it, and it calls Initialize next.
		/// </summary>
		private Ship(Action<AnimationElement> renderer) : base(renderer)
		{
		}

		private void Initialize(IGraphicElement graphic, Direction direction, double x, double y, double speed,
			CollisionEffectInfo collisionEffect, ShipType shipType, TimeSpan tailLength, AudioProvider audio)
		{
			// A vertical mover must sit on a column's centre line, so x = 3.5 passes for North and
			// x = 3.4 throws.
			if(direction == Direction.North || direction == Direction.South) {
				if(GetFraction(x) != 0.5) {
					throw new ArgumentOutOfRangeException(nameof(x), "For a North or South Ship, the x coordinate must be in the middle of a square.");
				}
			}
			if (direction == Direction.East || direction == Direction.West) {
				if(GetFraction(y) != 0.5d) {
					throw new ArgumentOutOfRangeException(nameof(y), "For an East or West Ship, the y coordinate must be in the middle of a square.");
				}
			}
			_audio = audio;
			_graphic = graphic;
			GridX = x;
			GridY = y;
			Direction = direction;
			_speed = speed;
			_collisionEffect = new CollisionEffect(collisionEffect);
			ShipType = shipType;
			_tailLength = tailLength;
			_tail = new LinkedList<Point>();
			_tail.AddLast(Position);
			var directionVector = ShipCollisionDetector.GetDirectionVector(Direction);
			var end = Position + directionVector * -1f * (float)Speed * 30f;
			// Seeds 30 points between Position and a spot Speed × 30 behind it; each is pushed to
			// the front, so the list ends with Position.
			for (var i = 0; i < 30; i++) {
				_tail.AddFirst(Animator.Interpolate(Position, end, 30, i));
			}
		}

		/// <summary>
		/// Builds a throwaway North ship at (0.5, 0.5) with no audio, and returns ceil(0.5 + speed
		/// × 30), e.g. 4 for speed 0.1, plus an action that resets the ship there and draws its
		/// trail.
		/// </summary>
		public static Tuple<int, Action> GetRenderInfo(Action<AnimationElement> renderer, IGraphicElement graphic, ShipType type, double speed, TimeSpan tailLength)
		{
			if (graphic == null) throw new ArgumentNullException(nameof(graphic));

			var ship = new Ship(renderer);
			graphic.Animate();
			ship.Initialize(graphic, Direction.North, 0.5d, 0.5d, speed, new CollisionEffectInfo(), type, tailLength, null);
			return new Tuple<int, Action>((int)Math.Ceiling(0.5f + (float)speed * 0.5f * 60f), () => {
				ship.GridX = ship.GridY = 0.5d;
				ship.RenderWithTail();
			});
		}

		/// <summary>
		/// Narrowing to float can round across a whole number, e.g. 2.9999999999 becomes 3f;
		/// pulling back by 0.001 keeps the point in GridX's square.
		/// </summary>
		public Point Position
		{
			get
			{
				var x = (float)GridX;
				if (Math.Floor(x) > Math.Floor(GridX))
					x -= 0.001f;
				var y = (float)GridY;
				if (Math.Floor(y) > Math.Floor(GridY))
					y -= 0.001f;
				return new Point(x, y);
			}
		}

		public double GridX
		{
			get;
			private set;
		}

		public double GridY
		{
			get;
			private set;
		}

		/// <summary>
		/// Uses Truncate, so negative positions give negative fractions: -1.5 yields -0.5.
		/// </summary>
		public static double GetFraction(double position)
		{
			return position - Math.Truncate(position);
		}

		/// <summary>
		/// Changes this ship and possibly others by obstacle kind, and returns the computed contact
		/// point, or Point.Zero for an unmatched kind.
		/// </summary>
		public Point ResolveCollision(IShipCollision collision, IEnumerable<Ship> ships)
		{
			if (collision == null) throw new ArgumentNullException(nameof(collision));

			var newPosition = Point.Zero;
			switch(collision.Obstacle) {
				case CollisionObstacle.Diagonal:
					var diagonalCollision = collision as ShipToDiagonalCollision;
					newPosition = Position + ShipCollisionDetector.GetDirectionVector(Direction) * 0.111f;
					// Row picks the diagonal orientation, column is the incoming Direction's
					// integer value, so the table's columns follow the enum's order.
					var newDirection = _DiagonalDirections[diagonalCollision.Diagonal.IsSoutheast ? 1 : 0, (int)Direction];
					var otherShipInWay = FindShipBlockingDiagonalBounce(this, diagonalCollision.Diagonal, ships);
					// With nothing in the way the ship moves onto its new line and turns;
					// otherwise it reverses, trades state with the blocker, and the blocker
					// reverses unless already heading the new way.
					if (otherShipInWay == null) {
						double newX, newY;
						GetPositionAfterDiagonalBounce(Direction, diagonalCollision.Diagonal, GridX, GridY, out newX, out newY);
						GridX = newX;
						GridY = newY;
						Direction = newDirection;
					}
					else {
						if (otherShipInWay.Direction != newDirection)
							otherShipInWay.Direction = otherShipInWay.Direction.Opposite();
						SwapStates(otherShipInWay);
						Direction = Direction.Opposite();
						ResolveShipCollisionEffect(otherShipInWay, newPosition);
					}
					ResolveShipCollisionEffect(diagonalCollision.Diagonal);
					break;
				case CollisionObstacle.Ship:
					var shipCollision = collision as ShipToShipCollision;
					newPosition = Position;
					// The returned point is the mean of all positions, e.g. (1,1), (2,1), (3,1)
					// sum to (6,3), divided by 3 gives (2,1); this ship always reverses, others
					// only in the crossing case.
					if(shipCollision.IsTangential) {
						foreach (var other in shipCollision.Others) {
							newPosition += other.Position;
							//Deal with case where they are tangential along an edge, but moving non-parallel to that edge
							if ( ( (Direction == Direction.North || Direction == Direction.South) &&
								((GetFraction(other.GridX) < 0.5d - _TangentialCollisionThreshold && other.Direction == Direction.East) || 
								(GetFraction(other.GridX) > 0.5d + _TangentialCollisionThreshold && other.Direction == Direction.West)) ) ||
							   ( (Direction == Direction.East || Direction == Direction.West) &&
								((GetFraction(other.GridY) < 0.5d - _TangentialCollisionThreshold && other.Direction == Direction.South) ||
								(GetFraction(other.GridY) > 0.5d + _TangentialCollisionThreshold && other.Direction == Direction.North))) ) {
								other.Direction = other.Direction.Opposite();
							}
							ResolveShipCollisionEffect(other, (Position + other.Position) * 0.5f);
						}
						newPosition /= shipCollision.Others.Count() + 1;
						Direction = Direction.Opposite();
					}
					else {
						// Head-on contact uses only the first other ship: the pair meet at their
						// midpoint and trade state and direction.
						var other = shipCollision.Others.First();
						newPosition = (Position + other.Position) * 0.5f;
						SwapStates(other);
						SwapDirections(other);
						ResolveShipCollisionEffect(other, newPosition);
					}
					break;
				case CollisionObstacle.Wall:
					newPosition = Position + ShipCollisionDetector.GetDirectionVector(Direction) * 0.111f;
					Direction = Direction.Opposite();
					break;
			}
			return newPosition;
		}

		/// <summary>
		/// Tries this ship first, then the reverse order, so each type pair needs one case: Ice
		/// meeting Hero finds no Ice case and falls back to Hero-then-Ice.
		/// </summary>
		private void ResolveShipCollisionEffect(Ship other, Point collisionPosition)
		{
			if(!ResolveShipCollisionEffect(this, other, collisionPosition)) {
				ResolveShipCollisionEffect(other, this, collisionPosition);
			}
		}

		private static bool ResolveShipCollisionEffect(Ship first, Ship second, Point collisionPosition)
		{
			var handled = false;
			switch (first.ShipType) {
				case ShipType.Hero:
					switch (second.ShipType) {
						case ShipType.Hero:
							handled = true;
							break;
						case ShipType.Ice:
							// Frozen and Burning ramp down over 180 and 150 frames and then return
							// to Normal by themselves.
							first._collisionEffect.SetEffect(CollisionEffectState.Frozen, 180, true, true);
							first._audio.Play(DefinedSample.Freeze, collisionPosition, false);
							handled = true;
							break;
						case ShipType.Fire:
							if (first._collisionEffect.State == CollisionEffectState.Frozen) {
								// Fire on a frozen hero thaws it at once: the state is Normal
								// immediately.
								first._collisionEffect.SetEffect(CollisionEffectState.Normal, 1, false, true);
							}
							else {
								first._collisionEffect.SetEffect(CollisionEffectState.Burning, 150, true, true);
								first._audio.Play(DefinedSample.Burn, collisionPosition, false);
							}
							handled = true;
							break;
					}
					break;
				case ShipType.Ice:
					switch (second.ShipType) {
						case ShipType.Ice:
							break;
						case ShipType.Fire:
							// Neither ramps down nor returns to Normal, so HasDisappeared turns
							// true after 30 and 45 frames.
							first._collisionEffect.SetEffect(CollisionEffectState.Evaporating, 30, false, false);
							first._audio.Play(DefinedSample.Evaporate, collisionPosition, false);
							second._collisionEffect.SetEffect(CollisionEffectState.Fizzling, 45, false, false);
							second._audio.Play(DefinedSample.Fizzle, collisionPosition, false);
							handled = true;
							break;
					}
					break;
				case ShipType.Fire:
					switch (second.ShipType) {
						case ShipType.Fire:
							handled = true;
							break;
					}
					break;
			}
			return handled;
		}

		private void ResolveShipCollisionEffect(Diagonal diagonal)
		{
			switch (ShipType) {
				case ShipType.Hero:
					break;
				case ShipType.Ice:
					diagonal.IsFrozen = true;
					break;
				case ShipType.Fire:
					diagonal.IsBurning = true;
					break;
			}
		}

		/// <summary>
		/// Snaps the coordinate along the current direction to the square's centre and shifts the
		/// other by the same amount, signed by orientation: North into a southeast diagonal from
		/// (2.5, 3.6) gives (2.4, 3.5).
		/// </summary>
		private static void GetPositionAfterDiagonalBounce(Direction direction, Diagonal diagonal,
			double previousX, double previousY, out double newX, out double newY)
		{
			var diagonalSign = diagonal.IsSoutheast ? 1 : -1;
			switch (direction) {
				case Direction.North:
				default:
					newY = Math.Truncate(previousY) + 0.5d;
					newX = previousX - (previousY - newY) * diagonalSign;
					break;
				case Direction.South:
					newY = Math.Truncate(previousY) + 0.5d;
					newX = previousX - (previousY - newY) * diagonalSign;
					break;
				case Direction.East:
					newX = Math.Truncate(previousX) + 0.5d;
					newY = previousY - (previousX - newX) * diagonalSign;
					break;
				case Direction.West:
					newX = Math.Truncate(previousX) + 0.5d;
					newY = previousY - (previousX - newX) * diagonalSign;
					break;
			}
		}

		/// <summary>
		/// Nothing is traded if either ship is frozen. Base speeds always swap otherwise; effect
		/// objects, with their remaining frames, swap only when one ship burns and neither is Ice.
		/// </summary>
		private void SwapStates(Ship other)
		{
			if (_collisionEffect.State != CollisionEffectState.Frozen && other._collisionEffect.State != CollisionEffectState.Frozen) {
				var speedTemp = other._speed;
				other._speed = _speed;
				_speed = speedTemp;
				if ((_collisionEffect.State == CollisionEffectState.Burning ||
					other._collisionEffect.State == CollisionEffectState.Burning) &&
					ShipType != ShipType.Ice && other.ShipType != ShipType.Ice) {
					var tempEffect = other._collisionEffect;
					other._collisionEffect = _collisionEffect;
					_collisionEffect = tempEffect;
				}
			}
		}

		/// <summary>
		/// A frozen ship does not move, so only the other turns back; otherwise the ships exchange
		/// directions.
		/// </summary>
		private void SwapDirections(Ship other)
		{
			if (other._collisionEffect.State == CollisionEffectState.Frozen) {
				Direction = Direction.Opposite();
			}
			else if (_collisionEffect.State == CollisionEffectState.Frozen) {
				other.Direction = other.Direction.Opposite();
			}
			else {
				var directionTemp = other.Direction;
				other.Direction = Direction;
				Direction = directionTemp;
			}
		}

		/// <summary>
		/// A blocker shares the ship's square, sits on the paired side of the diagonal and
		/// overlaps, at radius 0.111, the spot the ship would move to; returns the first match or
		/// null.
		/// </summary>
		private static Ship FindShipBlockingDiagonalBounce(Ship ship, Diagonal diagonal, IEnumerable<Ship> ships)
		{
			double newGridX, newGridY;
			GetPositionAfterDiagonalBounce(ship.Direction, diagonal, ship.GridX, ship.GridY, out newGridX, out newGridY);

			var result = ships.Where(other => other != ship)
				.Where(other => Math.Truncate(ship.GridX) == Math.Truncate(other.GridX))
				.Where(other => Math.Truncate(ship.GridY) == Math.Truncate(other.GridY))
				.Where(other => AreOnSameSideOfDiagonal(ship.Direction, ship.GridX, ship.GridY, other.Direction, other.GridX, other.GridY, diagonal))
				.Where(other => ShipCollisionDetector.CirclesOverlap(newGridX, newGridY, 0.111f, other.GridX, other.GridY, 0.111f));

			return result.FirstOrDefault();
		}

		/// <summary>
		/// Finds each ship's half of the square and returns true only when the second's half is the
		/// one paired with the first's for this orientation; other side1 values act as North.
		/// </summary>
		private static bool AreOnSameSideOfDiagonal(Direction direction1, double gridX1, double gridY1,
			Direction direction2, double gridX2, double gridY2, Diagonal diagonal)
		{
			var side1 = GetSideOfSquare(direction1, gridX1, gridY1);
			var side2 = GetSideOfSquare(direction2, gridX2, gridY2);
			switch (side1) {
				case Direction.North:
				default:
					//North corresponds to East for southeast diagonal, and West otherwise
					return diagonal.IsSoutheast ? side2 == Direction.East : side2 == Direction.West;
				case Direction.South:
					//South corresponds to West for southeast diagonal, and East otherwise
					return diagonal.IsSoutheast ? side2 == Direction.West : side2 == Direction.East;
				case Direction.East:
					//East corresponds to North for southeast diagonal, and South otherwise
					return diagonal.IsSoutheast ? side2 == Direction.North : side2 == Direction.South;
				case Direction.West:
					//West corresponds to South for southeast diagonal, and North otherwise
					return diagonal.IsSoutheast ? side2 == Direction.South : side2 == Direction.North;
			}
		}

		/// <summary>
		/// Vertical movers are placed by their y fraction, horizontal by x; exactly 0.5 counts as
		/// South or East, and GridY 4.3 gives North.
		/// </summary>
		private static Direction GetSideOfSquare(Direction direction, double gridX, double gridY)
		{
			if(direction == Direction.North || direction == Direction.South) {
				return (GetFraction(gridY) < 0.5d) ? Direction.North : Direction.South;
			}
			else {
				return (GetFraction(gridX) < 0.5d) ? Direction.West : Direction.East;
			}
		}

		/// <summary>
		/// Uses Speed, so burning boosts the step: base 0.1 at half progress gives 0.15, and time 2
		/// moves 0.3. Y grows southward, so North subtracts.
		/// </summary>
		public void AdvanceBy(double time)
		{
			if (_collisionEffect.State == CollisionEffectState.Frozen)
				return;
			var distance = Speed * time;
			switch (Direction) {
				case Direction.North:
					GridY -= distance;
					break;
				case Direction.South:
					GridY += distance;
					break;
				case Direction.East:
					GridX += distance;
					break;
				case Direction.West:
					GridX -= distance;
					break;
			}
		}

		protected override void DoTickLogic()
		{
			_collisionEffect.Tick();
			// A frozen ship keeps appending the same point, so older points are trimmed away and
			// the trail shrinks onto it.
			if (Position != _tail.Last.Value || _collisionEffect.State == CollisionEffectState.Frozen) {
				_tail.AddLast(Position);
				while (_tail.Count > _tailLength.TotalSeconds * 60d) {
					_tail.RemoveFirst();
				}
			}
		}

		public override void Render()
		{
			_graphic.Animate(TicksSinceLastRender);
			// The trail counts as straight only when its larger axis span is within 0.0001 of
			// Speed × 0.5 × 58 and it does not span both axes.
			var maxTailLength = (float)Speed * 0.5f * 58f;
			var currentTailLength = _tail.Last.Value - _tail.First.Value;
			var maxCurrent = Math.Max(Math.Abs(currentTailLength.X), Math.Abs(currentTailLength.Y));
			var unobstructed = Math.Abs(maxTailLength - maxCurrent) < 0.0001d;
			var turning = !unobstructed || ((_tail.First.Value.X != _tail.Last.Value.X) && (_tail.First.Value.Y != _tail.Last.Value.Y));
			
			if(!_renderComposite || turning || _collisionEffect.State != CollisionEffectState.Normal) {
				RenderWithTail();
			}
			else {
				// Fetched anew each render, then rotated and shifted half its length minus 0.5
				// behind the ship, +Y for North since Y grows southward.
				_groupedGraphic = _renderedShipProvider(ShipType, Speed, _tailLength);
				switch (Direction) {
					case Direction.North:
						_groupedGraphic.RotateTo(0f);
						_groupedGraphic.Position = Position + new Point(0f, _groupedGraphic.Height / 2f - 0.5f);
						break;
					case Direction.South:
						_groupedGraphic.RotateTo((float)Math.PI);
						_groupedGraphic.Position = Position - new Point(0f, _groupedGraphic.Height / 2f - 0.5f);
						break;
					case Direction.East:
						_groupedGraphic.RotateTo((float)Math.PI / 2f);
						_groupedGraphic.Position = Position - new Point(_groupedGraphic.Width / 2f - 0.5f, 0f);
						break;
					case Direction.West:
						_groupedGraphic.RotateTo(-(float)Math.PI / 2f);
						_groupedGraphic.Position = Position + new Point(_groupedGraphic.Width / 2f - 0.5f, 0f);
						break;
				}
				_groupedGraphic.Render(Renderer);
			}
			base.Render();
		}

		private void RenderWithTail()
		{
			float overallSizeModifier;
			Color overallColorModifier;
			// Burning and Frozen ramp down, so 1 − progress rises and the color moves from the
			// effect color to Color.One; Evaporating and Fizzling shrink toward their target size
			// and color.
			switch(_collisionEffect.State) {
				case CollisionEffectState.Burning:
					overallSizeModifier = 1.0f;
					overallColorModifier = Animator.Interpolate(Constants.ColorBurning, Color.One, 1.0d - _collisionEffect.PercentOfEffect);
					break;
				case CollisionEffectState.Evaporating:
					overallSizeModifier = Animator.Interpolate(1.0f, Constants.SizeEvaporating, _collisionEffect.PercentOfEffect);
					overallColorModifier = Animator.Interpolate(Color.One, Constants.ColorEvaporating, _collisionEffect.PercentOfEffect);
					break;
				case CollisionEffectState.Fizzling:
					overallSizeModifier = Animator.Interpolate(1.0f, Constants.SizeFizzling, _collisionEffect.PercentOfEffect);
					overallColorModifier = Animator.Interpolate(Color.One, Constants.ColorFizzling, _collisionEffect.PercentOfEffect);
					break;
				case CollisionEffectState.Frozen:
					overallSizeModifier = 1.0f;
					overallColorModifier = Animator.Interpolate(Constants.ColorFrozen, Color.One, 1.0d - _collisionEffect.PercentOfEffect);
					break;
				case CollisionEffectState.Normal:
				default:
					overallSizeModifier = 1.0f;
					overallColorModifier = Color.One;
					break;
			}

			const float TailSize = 0.37f;
			var graphic = _graphic;
			// Each trail copy gets alpha 4.5 divided by the point count, about 0.145 for 31
			// points; the head is then drawn at full color.
			graphic.AdjustColor(overallColorModifier * new Color(1f, 1f, 1f, 4.5f / _tail.Count)); //Transparency modifier
			var tailGroupSize = _tail.Count * 3;
			var tailGroupIndex = 0f;
			for (var point = _tail.First; point.Next != null; point = point.Next) {
				tailGroupIndex += 1;
				var point1 = point.Value;
				var point2 = point.Next.Value;
				for (var i = 0; i < 3; i++) {
					// Size grows along the trail, oldest smallest: with 31 points the first copy
					// uses 3/93 of TailSize and the last 92/93.
					var tailIndex = ((tailGroupIndex * 3f) + i) / tailGroupSize;
					graphic.Position = Animator.Interpolate(point1, point2, 3, i);
					graphic.ScaleBy(TailSize * tailIndex * overallSizeModifier);
					graphic.Render(Renderer);
				}
			}
			graphic.AdjustColor(overallColorModifier);
			graphic.Position = _tail.Last();
			graphic.ScaleBy(TailSize * overallSizeModifier);
			graphic.Render(Renderer);
		}

		public ShipType ShipType
		{
			get;
			private set;
		}

		/// <summary>
		/// Row 0 is for non-southeast diagonals and row 1 for southeast; each entry is the
		/// direction taken after the bounce.
		/// </summary>
		private static Direction[,] InitializeDiagonalDirections()
		{
			var result = new Direction[2, 4];
			result[0, 0] = Direction.East;
			result[0, 1] = Direction.West;
			result[0, 2] = Direction.North;
			result[0, 3] = Direction.South;
			result[1, 0] = Direction.West;
			result[1, 1] = Direction.East;
			result[1, 2] = Direction.South;
			result[1, 3] = Direction.North;
			return result;
		}

		private static Direction[,] _DiagonalDirections = InitializeDiagonalDirections();

		internal ShipInfo ShipInfo
		{
			get
			{
				// Saves base speed, not the boosted Speed, since the effect is saved alongside;
				// the tail is a deferred projection over the live list, read when enumerated.
				return new ShipInfo(ShipType, Direction, GridX, GridY, _speed, _collisionEffect.CollisionEffectInfo,
					_tail.Select(point => point), _tailLength);
			}
		}

		public Direction Direction
		{
			get;
			private set;
		}

		public double Speed
		{
			get
			{
				switch (_collisionEffect.State) {
					case CollisionEffectState.Burning:
						// Burning adds the progress share of base speed, doubling it at first: 0.1
						// with 75 of 150 frames left gives 0.15.
						return _speed + (_speed * _collisionEffect.PercentOfEffect);
					case CollisionEffectState.Frozen:
						return 0;
					default:
						break;
				}
				return _speed;
			}
		}

		public bool CanCollide
		{
			get
			{
				switch(_collisionEffect.State) {
					case CollisionEffectState.Evaporating:
					case CollisionEffectState.Fizzling:
						return false;
					default:
						break;
				}
				return true;
			}
		}

		public bool HasDisappeared
		{
			get
			{
				switch(_collisionEffect.State) {
					case CollisionEffectState.Evaporating:
					case CollisionEffectState.Fizzling:
						// These effects never return to Normal, so progress stays exactly 1.0 once
						// frames reach zero and the exact comparison holds.
						return _collisionEffect.PercentOfEffect == 1.0d;
				}
				return false;
			}
		}
	}
}
