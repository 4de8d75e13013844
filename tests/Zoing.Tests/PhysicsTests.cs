/*
 * Drives ship movement and collision logic directly, without a running game. Ships and diagonals
 * get a do-nothing draw callback, a plain square graphic and a silent audio provider, and walls
 * and diagonals reach ShipCollisionDetector as lambdas over grid positions. Tests ask
 * FindNextCollision for the earliest hit within a frame, then pass a collision to
 * Ship.ResolveCollision and check directions, speeds, positions and the effect states that Ice and
 * Fire leave on ships and diagonals. Effect timing is driven by calling Tick once per frame, and
 * the last two tests check a wall's growth and a skin preview's fading.
 */
using System;
using System.Linq;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.Physics;
using Xunit;

namespace Zoing.Tests
{
    public class PhysicsTests
    {
        /// <summary>
        /// Hands out one silent sample for any request and leaves positions as given, so resolving
        /// collisions can play sounds with no output.
        /// </summary>
        private static readonly AudioProvider Audio = new AudioProvider(_ => NoOpAudioSample.Instance, position => position, 1f);

        /// <summary>
        /// Times are fractions of the frame, found as distance over speed. A ship meets a wall when
        /// its centre is 0.111 short of the cell edge, and a diagonal when it is 0.111 short of the
        /// cell centre. East from 0.25 reaches 0.889 after 0.639; from 0.8 at speed 0.9 it reaches
        /// 1.389 after 0.589 / 0.9 = 0.6544. A diagonalCell of −1 means no diagonal, and a diagonal
        /// already behind the ship is not met.
        /// </summary>
        [Theory]
        [InlineData(Direction.East, 0.25, 0.5, 1, true, -1, CollisionObstacle.Wall, 0.639)]
        [InlineData(Direction.West, 0.75, 0.5, 1, true, -1, CollisionObstacle.Wall, 0.639)]
        [InlineData(Direction.East, 0.25, 0.5, 0.1, true, -1, CollisionObstacle.None, 0)]
        [InlineData(Direction.East, 0.2, 0.5, 1, false, 0, CollisionObstacle.Diagonal, 0.189)]
        [InlineData(Direction.North, 0.5, 0.8, 1, false, 0, CollisionObstacle.Diagonal, 0.189)]
        [InlineData(Direction.East, 0.6, 0.5, 1, false, 0, CollisionObstacle.None, 0)]
        [InlineData(Direction.East, 0.8, 0.5, 0.9, false, 1, CollisionObstacle.Diagonal, 0.6544)]
        [InlineData(Direction.South, 0.5, 0.2, 1, true, 0, CollisionObstacle.Diagonal, 0.189)]
        public void ShipMeetsTheNearestWallOrDiagonalWithinTheFrame(Direction direction, double x, double y, double speed, bool wallAhead, int diagonalCell, CollisionObstacle expected, double time)
        {
            var ship = NewShip(ShipType.Hero, direction, x, y, speed);
            var cell = ship.Position.Floor;
            // Places the diagonal diagonalCell cells ahead along the heading.
            var diagonal = NewDiagonal(cell + ShipCollisionDetector.GetDirectionVector(direction) * diagonalCell, true);

            // The wall check is true only for the ship's own cell and heading, so the wall is the
            // far edge of its starting cell.
            var collision = ShipCollisionDetector.FindNextCollision(1, new[] { ship }, p => diagonalCell >= 0 && p.Floor == diagonal.Position ? diagonal : null,
                                                                    (d, p) => wallAhead && d == direction && p.Floor == cell);

            Assert.Equal(expected, collision.Obstacle);
            if (expected != CollisionObstacle.None)
            {
                Assert.Same(ship, collision.Ship);
                Assert.Equal(time, collision.Time, 3);
            }
        }

        [Fact]
        public void DetectorPicksTheEarliestCollisionOfShipsThatCanCollide()
        {
            // Meets the east edge of cell 0 after 0.639.
            var toWall = NewShip(ShipType.Hero, Direction.East, 0.25, 0.5, 1);
            // Meets the diagonal in cell 2 after 0.189, so it comes first.
            var toDiagonal = NewShip(ShipType.Hero, Direction.East, 2.2, 0.5, 1);
            var diagonal = NewDiagonal(new Point(2, 0), false);
            Func<Point, Diagonal> diagonals = p => p.Floor == diagonal.Position ? diagonal : null;
            Func<Direction, Point, bool> walls = (d, p) => d == Direction.East && p.Floor.X == 0;

            var first = ShipCollisionDetector.FindNextCollision(1, new[] { toWall, toDiagonal }, diagonals, walls);
            Assert.Same(toDiagonal, first.Ship);
            Assert.Equal(CollisionObstacle.Diagonal, first.Obstacle);

            // A burning diagonal lets ships through.
            diagonal.IsBurning = true;
            var next = ShipCollisionDetector.FindNextCollision(1, new[] { toWall, toDiagonal }, diagonals, walls);
            Assert.Same(toWall, next.Ship);
            Assert.Equal(CollisionObstacle.Wall, next.Obstacle);
            // Bouncing off a wall reverses the heading.
            toWall.ResolveCollision(next, new[] { toWall, toDiagonal });
            Assert.Equal(Direction.West, toWall.Direction);

            // Ships that are vanishing are left out; with none left there is nothing to pick.
            var vanishing = NewShip(ShipType.Ice, Direction.East, 0.25, 0.5, 1, new CollisionEffectInfo(CollisionEffectState.Evaporating, 30, 30, false, false));
            // An evaporating Ice ship cannot collide, so no ship is left to pick.
            Assert.Throws<InvalidOperationException>(() => ShipCollisionDetector.FindNextCollision(1, new[] { vanishing }, diagonals, walls));
            // A frame length of 1 is accepted; 1.5 is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => ShipCollisionDetector.FindNextCollision(1.5, new[] { toWall }, diagonals, walls));
        }

        [Fact]
        public void HeadOnShipsMeetAndSwapDirectionsAndSpeeds()
        {
            var east = NewShip(ShipType.Hero, Direction.East, 0.5, 0.5, 0.1);
            var west = NewShip(ShipType.Hero, Direction.West, 0.8, 0.5, 0.05);
            var ships = new[] { east, west };

            // With no walls or diagonals only the ships can meet, which is why the cast to
            // ShipToShipCollision holds.
            var collision = (ShipToShipCollision)ShipCollisionDetector.FindNextCollision(1, ships, p => null, (d, p) => false);
            Assert.Same(east, collision.Ship);
            Assert.Equal(new[] { west }, collision.Others);
            Assert.False(collision.IsTangential);
            // The 0.3 gap closes to the 0.222 contact distance at 0.15 a frame.
            Assert.Equal(0.52, collision.Time, 3);

            var position = east.ResolveCollision(collision, ships);
            // The point returned for the first ship lies at 0.65, half way between the starting
            // 0.5 and 0.8.
            Assert.Equal(0.65f, position.X, 4);
            Assert.Equal(new[] { Direction.West, Direction.East }, ships.Select(s => s.Direction));
            // Each ship reverses and takes the other's speed.
            Assert.Equal(new[] { 0.05, 0.1 }, ships.Select(s => s.Speed));
        }

        /// <summary>
        /// Only a diagonal with isSoutheast false separates them; a southeast one, like no diagonal
        /// at all, lets them meet.
        /// </summary>
        [Theory]
        [InlineData(null, CollisionObstacle.Ship)]
        [InlineData(false, CollisionObstacle.Diagonal)]
        [InlineData(true, CollisionObstacle.Ship)]
        public void CrossingShipsAreKeptApartOnlyByADiagonalBetweenThem(bool? isSoutheast, CollisionObstacle expected)
        {
            // Both in square (0,0): the North ship below its centre, the East ship left of it.
            var north = NewShip(ShipType.Hero, Direction.North, 0.5, 0.7, 0.1);
            var east = NewShip(ShipType.Hero, Direction.East, 0.3, 0.5, 0.1);
            var diagonal = isSoutheast.HasValue ? NewDiagonal(Point.Zero, isSoutheast.Value) : null;
            var ships = new[] { north, east };

            // The same diagonal, or none, is reported for every cell.
            var collision = ShipCollisionDetector.FindNextCollision(1, ships, p => diagonal, (d, p) => false);

            Assert.Equal(expected, collision.Obstacle);
            if (expected == CollisionObstacle.Ship)
            {
                Assert.True(((ShipToShipCollision)collision).IsTangential);
                // Both move 0.1 per frame, so at time t the gap on each axis is 0.2 − 0.1t. The
                // centres are 0.222 apart when √2 · (0.2 − 0.1t) = 0.222, that is at t ≈ 0.430.
                Assert.Equal(0.430, collision.Time, 3);
                // A glancing hit turns both back.
                north.ResolveCollision(collision, ships);
                Assert.Equal(new[] { Direction.South, Direction.West }, ships.Select(s => s.Direction));
            }
        }

        /// <summary>
        /// The ship is mirrored about the diagonal in cell (2,3), so its offset from the centre
        /// (2.5,3.5) swings onto the crossing axis. For example, a ship heading North from 0.2
        /// below the centre with a southeast diagonal leaves 0.2 to the left, heading West.
        /// </summary>
        [Theory]
        [InlineData(Direction.North, true, 2.5, 3.7, Direction.West, 2.3, 3.5)]
        [InlineData(Direction.North, false, 2.5, 3.7, Direction.East, 2.7, 3.5)]
        [InlineData(Direction.South, true, 2.5, 3.3, Direction.East, 2.7, 3.5)]
        [InlineData(Direction.South, false, 2.5, 3.3, Direction.West, 2.3, 3.5)]
        [InlineData(Direction.East, true, 2.3, 3.5, Direction.South, 2.5, 3.7)]
        [InlineData(Direction.East, false, 2.3, 3.5, Direction.North, 2.5, 3.3)]
        [InlineData(Direction.West, true, 2.7, 3.5, Direction.North, 2.5, 3.3)]
        [InlineData(Direction.West, false, 2.7, 3.5, Direction.South, 2.5, 3.7)]
        public void DiagonalTurnsTheShipOntoTheCrossingLine(Direction direction, bool isSoutheast, double x, double y, Direction expected, double newX, double newY)
        {
            var ship = NewShip(ShipType.Hero, direction, x, y, 0.1);
            var diagonal = NewDiagonal(new Point(2, 3), isSoutheast);

            ship.ResolveCollision(new ShipToDiagonalCollision(ship, diagonal, 0), new[] { ship });

            Assert.Equal(expected, ship.Direction);
            Assert.Equal(newX, ship.GridX, 6);
            Assert.Equal(newY, ship.GridY, 6);
            // A Hero ship leaves the diagonal's state as it was.
            Assert.False(diagonal.IsFrozen || diagonal.IsBurning);
        }

        [Fact]
        public void IceFreezesAndFireBurnsTheDiagonalsTheyBounceOn()
        {
            var diagonal = NewDiagonal(Point.Zero, true);
            Bounce(ShipType.Ice, diagonal);
            Assert.True(diagonal.IsFrozen);

            // Fire only thaws a frozen diagonal, and burns it the next time.
            Bounce(ShipType.Fire, diagonal);
            Assert.False(diagonal.IsFrozen || diagonal.IsBurning);
            Bounce(ShipType.Fire, diagonal);
            Assert.True(diagonal.IsBurning);
            // A burning diagonal takes no part in collisions.
            Assert.False(diagonal.CanInteract);
            // It burns through exactly 60 ticks and is still present before each of them.
            for (var i = 0; i < 60; i++)
            {
                Assert.False(diagonal.HasDisappeared);
                diagonal.Tick();
            }
            // Burnt out, it is found again so the board removes it.
            Assert.True(diagonal.HasDisappeared && diagonal.CanInteract);
        }

        /// <summary>
        /// A Hero meeting Ice is frozen, and one meeting Fire is burning. Ice and Fire make each
        /// other evaporate and fizzle, and ships of the same type change nothing. In these pairs it
        /// does not matter which ship resolves the collision.
        /// </summary>
        [Theory]
        [InlineData(ShipType.Hero, ShipType.Ice, CollisionEffectState.Frozen, CollisionEffectState.Normal)]
        [InlineData(ShipType.Ice, ShipType.Hero, CollisionEffectState.Normal, CollisionEffectState.Frozen)]
        [InlineData(ShipType.Fire, ShipType.Hero, CollisionEffectState.Normal, CollisionEffectState.Burning)]
        [InlineData(ShipType.Ice, ShipType.Fire, CollisionEffectState.Evaporating, CollisionEffectState.Fizzling)]
        [InlineData(ShipType.Fire, ShipType.Ice, CollisionEffectState.Fizzling, CollisionEffectState.Evaporating)]
        [InlineData(ShipType.Hero, ShipType.Hero, CollisionEffectState.Normal, CollisionEffectState.Normal)]
        [InlineData(ShipType.Ice, ShipType.Ice, CollisionEffectState.Normal, CollisionEffectState.Normal)]
        [InlineData(ShipType.Fire, ShipType.Fire, CollisionEffectState.Normal, CollisionEffectState.Normal)]
        public void ShipCollisionSetsTheEffectOfTheTypesThatMet(ShipType first, ShipType second, CollisionEffectState firstState, CollisionEffectState secondState)
        {
            var east = NewShip(first, Direction.East, 0.5, 0.5, 0.1);
            var west = NewShip(second, Direction.West, 0.8, 0.5, 0.1);

            Meet(east, west);

            Assert.Equal(firstState, east.ShipInfo.CollisionEffect.State);
            Assert.Equal(secondState, west.ShipInfo.CollisionEffect.State);
        }

        [Fact]
        public void EffectsLastTheirFramesAndChangeHowShipsMove()
        {
            // A frozen hero stands still for 180 frames, is not turned by a head-on hit and keeps
            // its speed; the other ship bounces off.
            var hero = NewShip(ShipType.Hero, Direction.East, 0.5, 0.5, 0.1);
            var ice = NewShip(ShipType.Ice, Direction.West, 0.8, 0.5, 0.05);
            Meet(hero, ice);
            // A frozen ship's speed is 0, so AdvanceBy leaves it at x 0.5.
            Assert.Equal(0d, hero.Speed);
            hero.AdvanceBy(1);
            Assert.Equal(0.5, hero.GridX);
            var other = NewShip(ShipType.Hero, Direction.West, 0.8, 0.5, 0.2);
            Meet(other, hero);
            Assert.Equal(Direction.East, other.Direction);
            // The other ship reverses but keeps its 0.2 instead of taking the frozen ship's 0.
            Assert.Equal(0.2, other.Speed);
            // 180 ticks end the freeze.
            Tick(hero, 180);
            Assert.Equal(CollisionEffectState.Normal, hero.ShipInfo.CollisionEffect.State);

            // Fire burns a hero up to double speed, fading back; a frozen hero is only thawed.
            var fire = NewShip(ShipType.Fire, Direction.West, 0.8, 0.5, 0.1);
            Meet(hero, fire);
            Assert.Equal(0.2, hero.Speed, 6);
            Tick(hero, 75);
            // From 0.2 just after the hit, 75 ticks bring the speed down to 0.15.
            Assert.Equal(0.15, hero.Speed, 6);
            // This hero is already frozen when Fire hits it, so after one tick it is back to
            // Normal instead of burning.
            var frozen = NewShip(ShipType.Hero, Direction.East, 0.5, 0.5, 0.1, new CollisionEffectInfo(CollisionEffectState.Frozen, 180, 100, true, true));
            Meet(frozen, fire);
            Tick(frozen, 1);
            Assert.Equal(CollisionEffectState.Normal, frozen.ShipInfo.CollisionEffect.State);

            // Ice and Fire stop colliding at once and vanish after 30 and 45 frames.
            var ice2 = NewShip(ShipType.Ice, Direction.East, 0.5, 0.5, 0.1);
            var fire2 = NewShip(ShipType.Fire, Direction.West, 0.8, 0.5, 0.1);
            Meet(ice2, fire2);
            Assert.False(ice2.CanCollide || fire2.CanCollide);
            Tick(ice2, 29);
            Tick(fire2, 29);
            Assert.False(ice2.HasDisappeared);
            Tick(ice2, 1);
            Tick(fire2, 1);
            Assert.True(ice2.HasDisappeared);
            // Ice is gone after 30 ticks while Fire remains; 15 more ticks, 45 in all, remove Fire
            // too.
            Assert.False(fire2.HasDisappeared);
            Tick(fire2, 15);
            Assert.True(fire2.HasDisappeared);
        }

        [Fact]
        public void WallGrowsToFullSizeWhenTheTicksJumpPastItsLastFrame()
        {
            AnimationElement drawn = null;
            // The draw callback keeps the last element the wall drew.
            var wall = new Wall(element => drawn = element, Graphic(), Point.Zero, false, false);
            // Four ticks per render over 15 renders make 60 ticks, so no render sees the ticks in
            // between.
            for (var render = 0; render < 15; render++)
            {
                for (var tick = 0; tick < 4; tick++)
                    wall.Tick();
                wall.Render();
            }
            // A height of 1 is the full size of the square graphic.
            Assert.Equal(1, drawn.Graphic.DisplayArea.Height, 3);
        }

        [Fact]
        public void SkinPreviewFadesItsBackgroundWithTheRest()
        {
            var drawn = new System.Collections.Generic.List<AnimationElement>();
            // The graphic factory returns a fresh square for every request, so each drawn element
            // can be checked on its own.
            var preview = new Dalrovo.Zoing.UI.SkinPreview(drawn.Add, _ => Graphic(), new Rectangle(Size.One, Point.Zero), () => Direction.Down);
            preview.Alpha.SetValue(0.5f);
            preview.Render();
            // Every element drawn, the background included, carries the preview's alpha of 0.5.
            Assert.All(drawn, element => Assert.Equal(0.5f, element.Graphic.ColorAdjustment.Alpha, 3));
        }

        private static void Meet(Ship ship, Ship other)
        {
            // Builds a head-on collision at time 0.4 directly instead of detecting one, so the
            // effect rules can be checked without placing ships exactly.
            ship.ResolveCollision(new ShipToShipCollision(ship, other, false, 0.4), new[] { ship, other });
        }

        private static void Bounce(ShipType type, Diagonal diagonal)
        {
            // Starts 0.3 into the diagonal's cell at mid height, heading East, so the diagonal
            // lies just ahead.
            var ship = NewShip(type, Direction.East, diagonal.Position.X + 0.3, diagonal.Position.Y + 0.5, 0.1);
            ship.ResolveCollision(new ShipToDiagonalCollision(ship, diagonal, 0), new[] { ship });
        }

        private static void Tick(Ship ship, int frames)
        {
            for (var i = 0; i < frames; i++)
                ship.Tick();
        }

        private static Ship NewShip(ShipType type, Direction direction, double x, double y, double speed, CollisionEffectInfo effect = default(CollisionEffectInfo))
        {
            // Each ship gets its own square graphic and a draw callback that ignores its argument;
            // with no effect given, it starts with the default CollisionEffectInfo.
            return new Ship(_ => { }, Graphic(), new ShipInfo(type, direction, x, y, speed, effect, new Point[0], TimeSpan.FromSeconds(0.5)), false, null, Audio);
        }

        private static Diagonal NewDiagonal(Point position, bool isSoutheast)
        {
            return new Diagonal(_ => { }, Graphic(), Audio, new DiagonalInfo(position, isSoutheast));
        }

        private static IGraphicElement Graphic()
        {
            // A unit square centred on the origin, with no rotation and speed 1.
            var square = new MutableQuadrangle(new Point(-0.5f, -0.5f), new Point(0.5f, -0.5f), new Point(0.5f, 0.5f), new Point(-0.5f, 0.5f));
            return new GraphicElement(new AnimationElement(null, square, AnimationElement.RotationMethod.None, 0, Color.One), 1);
        }
    }
}
