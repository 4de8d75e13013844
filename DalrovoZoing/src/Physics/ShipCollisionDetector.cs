/*
 * Finds the earliest collision of any ship against a wall, a diagonal or another ship, within the
 * remaining part of a step given as a value from 0 to 1. FindNextCollision keeps only ships that
 * can collide and asks the wall, diagonal and ship-to-ship searches for each ship's first hit. It
 * keeps the earliest hit per ship and then the earliest overall. Callers supply two lookups: one
 * returns the diagonal at a point or null, and the other tells whether a wall lies in a direction
 * from a point. Each search returns NoCollision.Instance when nothing is found, and times come
 * from distance in grid squares divided by speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.GameUI;


namespace Dalrovo.Zoing.Physics
{
    public static class ShipCollisionDetector
    {
        public static IShipCollision FindNextCollision(double timeRemaining, IEnumerable<Ship> ships, Func<Point, Diagonal> diagonalChecker, Func<Direction, Point, bool> wallChecker)
        {
            // Both 0 and 1 are accepted, and only values outside that range throw.
            if (timeRemaining < 0.0 || timeRemaining > 1.0) {
                throw new ArgumentOutOfRangeException("timeRemaining", "The time remaining must be greater than zero and no more than one.");
            }
            
            // The filtered sequence is deferred, so it is re-evaluated wherever it is enumerated.
            // It also serves as the pool of partners in the ship-to-ship search, which therefore
            // ignores ships that cannot collide as well.
            ships = ships.Where(c => c.CanCollide);
            
            // OrderBy is stable, so when two ships share the earliest time, the one met first in
            // the input wins.
            var result = from ship in ships
                         select new { ship, nextWallCollision = FindNextWallCollision(timeRemaining, ship, wallChecker) } into c
                         select new { c, nextDiagonalCollision = FindNextDiagonalCollision(timeRemaining, c.ship, diagonalChecker) } into c
                         select new { c, nextShipCollision = GetEarliestShipToShipCollision(timeRemaining, c.c.ship, ships, diagonalChecker, wallChecker) } into c
                         select new { c, earliest = GetEarliestCollision(c.c.c.nextWallCollision, c.c.nextDiagonalCollision, c.nextShipCollision) } into c
                         orderby c.earliest.Time
                         select c.earliest;
            // First throws InvalidOperationException when no ship can collide.
            return result.First();
        }

        private static IShipCollision GetEarliestShipToShipCollision(double timeRemaining, Ship ship, IEnumerable<Ship> ships, Func<Point, Diagonal> diagonalChecker, Func<Direction, Point, bool> wallChecker)
        {
            // The diagonal is looked up once, at this ship's position, and used for both diagonal
            // separation tests.
            var diagonal = diagonalChecker(ship.Position);

            // Cheap tests run before the time calculation and drop partners that are separated by
            // a diagonal or wall, out of reach within the remaining time, or behind this ship.
            // Only hits no later than timeRemaining are kept.
            var result = from other in ships
                         where
                         other != ship &&
                         !ShipsOnDifferentAxisSeparatedByNearDiagonal(ship, other, diagonal) &&
                         !ShipsOnSameAxisSeparatedByNearDiagonal(ship, other, diagonal) &&
                         !ShipsOnSameAxisSeparatedByNearWall(ship, other, wallChecker) &&
                         ShipsAreWithinRange(timeRemaining, ship, other) &&
                         ShipIsMovingTowardsOther(ship, other)
                         select new { Other = other, nextShipCollision = CalculateShipToShipCollision(ship, other) } into c
                         where
                         c.nextShipCollision.Time <= timeRemaining
                         orderby c.nextShipCollision.Time
                         select c.nextShipCollision;
            
            var collision = result.FirstOrDefault() ?? NoCollision.Instance;

            // A tangential earliest hit is replaced by one collision that lists every partner hit
            // tangentially at exactly that time, so simultaneous contacts are reported together.
            // Building that list re-runs the query.
            var shipToShip = collision as ShipToShipCollision;
            if (shipToShip != null && shipToShip.IsTangential) {
                diagonal = diagonalChecker(ship.Position);
                ShipsOnSameAxisSeparatedByNearDiagonal(ship, shipToShip.Others.First(), diagonal);

                collision = new ShipToShipCollision(shipToShip.Ship, result.OfType<ShipToShipCollision>().Where(c => c.IsTangential && c.Time == shipToShip.Time).SelectMany(c => c.Others), true, shipToShip.Time);
            }

            return collision;
        }

        /// <summary>
        /// Checks only this ship's heading against the other's position on that axis, and North
        /// means decreasing Y. For example, heading North at GridY 5 toward a ship at GridY 3 gives
        /// true, and equal coordinates give false.
        /// </summary>
        private static bool ShipIsMovingTowardsOther(Ship ship, Ship other)
        {
            switch (ship.Direction) {
                case Direction.North:
                    return ship.GridY > other.GridY;

                case Direction.South:
                    return ship.GridY < other.GridY;

                case Direction.West: // -X
                    return ship.GridX > other.GridX;

                case Direction.East: // +X
                    return ship.GridX < other.GridX;

                default:
                    throw new ArgumentOutOfRangeException("ship", "The ship's direction was not recognized.");
            }
        }

        /// <summary>
        /// Comparisons are strict, so ties fall to the later argument. With the call order used, a
        /// ship hit beats a diagonal and a diagonal beats a wall.
        /// </summary>
        private static IShipCollision GetEarliestCollision(IShipCollision collision1, IShipCollision collision2, IShipCollision collision3)
        {
            return (collision1.Time < collision2.Time && collision1.Time < collision3.Time)
                ? collision1 : (collision2.Time < collision3.Time) ? collision2 : collision3;
        }

        /// <summary>
        /// Treats both ships as moving circles and solves for when their centres first come within
        /// the contact distance. The time returned is in the same units as speed, and the caller
        /// still checks it against timeRemaining.
        /// </summary>
        private static IShipCollision CalculateShipToShipCollision(Ship ship, Ship other)
        {
            // The relative velocity is in grid squares per frame and is not unit length. For
            // example, East at speed 2 against West at speed 1 gives (3, 0).
            var relativeVelocity = (GetDirectionVector(ship.Direction).ToDPoint() * ship.Speed) - (GetDirectionVector(other.Direction).ToDPoint() * other.Speed);
            // Ships with equal velocity never close the gap, and returning here also avoids
            // normalizing a zero vector.
            if (relativeVelocity == DPoint.Zero) {
                return NoCollision.Instance;
            }

            var normalizedCenterline = relativeVelocity.Normalize;
            var centerA = new DPoint(ship.GridX, ship.GridY);
            var centerB = new DPoint(other.GridX, other.GridY);
            var aToB = centerB - centerA;
            
            double rejection;
            var projection = normalizedCenterline.Dot(aToB);
            // A non-positive projection means the other ship is not ahead along the relative
            // motion.
            if (projection <= 0.0) {
                return NoCollision.Instance;
            }

            var aToBDistance = aToB.Magnitude;
            // Rejection is the squared perpendicular distance from the other centre to the line of
            // relative motion.
            rejection = (aToBDistance * aToBDistance) - (projection * projection);
            // This limit is a squared distance, about the square of the 0.222 used in
            // ShipsAreWithinRange.
            var rejectionDistanceLimit = 0.0492840012702942;
            var rejectionDistanceSquared = rejectionDistanceLimit - rejection;
            // A rejection up to 1e-9 over the limit still counts as a hit. The clamp below then
            // turns its small negative remainder into 0 so that Sqrt does not return NaN.
            if ((rejection - 1.0E-09) >= rejectionDistanceLimit) {
                return NoCollision.Instance;
            }

            if (rejectionDistanceSquared < 0.0 && rejectionDistanceSquared > -1.0E-09) {
                rejectionDistanceSquared = 0.0;
            }

            // Worked example: a ship heading East at speed 1 from (0, 0.5) and another heading
            // West at speed 1 from (1, 0.5) give relative velocity (2, 0), projection 1 and
            // rejection 0. The distance is then 1 - 0.222 = 0.778, and the time is 0.778 / 2 =
            // 0.389.
            var distance = projection - Math.Sqrt(rejectionDistanceSquared);
            var relSpeed = relativeVelocity.Magnitude;
            // Times above 1 are discarded here.
            if (relSpeed < distance) {
                return NoCollision.Instance;
            }

            var normTime = distance / relSpeed;
            // The third argument is true only when the paths are perpendicular.
            return new ShipToShipCollision(ship, other, !ShipsAreMovingParallel(ship, other), normTime);
        }

        /// <summary>
        /// Y grows southward, so North is (0, -1).
        /// </summary>
        public static Point GetDirectionVector(Direction direction)
        {
            switch (direction) {
                case Direction.North:
                    return new Point(0.0f, -1f);
                case Direction.South:
                    return new Point(0.0f, 1f);
                case Direction.East:
                    return new Point(1f, 0.0f);
                case Direction.West:
                    return new Point(-1f, 0.0f);
                default:
                    throw new ArgumentOutOfRangeException("direction", "The direction was not recognized.");
            }
        }
        /// <summary>
        /// Handles a perpendicular pair in the same square with a diagonal at this ship's position.
        /// Halves come from Ship.GetFraction along each ship's own axis of travel. With a southeast
        /// diagonal the ships are separated when both fractions are on the same side of 0.5, and
        /// otherwise when they are on opposite sides. A fraction of exactly 0.5 is never separated,
        /// and fractions 0.3 and 0.2 with a southeast diagonal give true.
        /// </summary>
        private static bool ShipsOnDifferentAxisSeparatedByNearDiagonal(Ship ship, Ship other, Diagonal diagonal)
        {
            if (!ShipsAreInSameSquare(ship, other)) {
                return false;
            }

            switch (ship.Direction) {
                case Direction.North:
                case Direction.South:
                    if (other.Direction != Direction.East && other.Direction != Direction.West) {
                        return false;
                    }

                    if (diagonal != null) {
                        if (Ship.GetFraction(ship.GridY) < 0.5) {
                            if ((Ship.GetFraction(other.GridX) < 0.5 && diagonal.IsSoutheast) || (Ship.GetFraction(other.GridX) > 0.5 && !diagonal.IsSoutheast)) {
                                return true;
                            }
                        }
                        if (Ship.GetFraction(ship.GridY) > 0.5) {
                            if ((Ship.GetFraction(other.GridX) < 0.5 && !diagonal.IsSoutheast) || (Ship.GetFraction(other.GridX) > 0.5 && diagonal.IsSoutheast)) {
                                return true;
                            }
                        }
                    }
                    break;

                case Direction.East:
                case Direction.West:
                    if (other.Direction != Direction.North && other.Direction != Direction.South) {
                        return false;
                    }

                    if (diagonal != null) {
                        if (Ship.GetFraction(ship.GridX) < 0.5) {
                            if ((Ship.GetFraction(other.GridY) < 0.5 && diagonal.IsSoutheast) || (Ship.GetFraction(other.GridY) > 0.5 && !diagonal.IsSoutheast)) {
                                return true;
                            }
                        }
                        if (Ship.GetFraction(ship.GridX) > 0.5) {
                            if ((Ship.GetFraction(other.GridY) < 0.5 && !diagonal.IsSoutheast) || (Ship.GetFraction(other.GridY) > 0.5 && diagonal.IsSoutheast)) {
                                return true;
                            }
                        }
                    }
                    break;
            }

            return false;
        }
        /// <summary>
        /// A broad test on squared distance: the centres must be closer than 0.222 plus both ships'
        /// travel in timeRemaining. For example, speeds 1 and 1 with timeRemaining 0.5 give a reach
        /// of 1.222.
        /// </summary>
        private static bool ShipsAreWithinRange(double timeRemaining, Ship ship1, Ship ship2)
        {
            var deltaX = ship1.GridX - ship2.GridX;
            var deltaY = ship1.GridY - ship2.GridY;
            var distanceSquared = Math.Pow(deltaX, 2.0) + Math.Pow(deltaY, 2.0);
            return (distanceSquared < Math.Pow(0.222f + (ship1.Speed * timeRemaining) + (ship2.Speed * timeRemaining), 2));
        }
        /// <summary>
        /// The comparison is strict, so circles that only touch do not overlap.
        /// </summary>
        public static bool CirclesOverlap(double gridX1, double gridY1, double radius1, double gridX2, double gridY2, double radius2)
        {
            var distanceSquared = Math.Pow(gridX1 - gridX2, 2.0) + Math.Pow(gridY1 - gridY2, 2.0);
            return (distanceSquared < Math.Pow(radius1 + radius2, 2));
        }
        /// <summary>
        /// The diagonal argument is the one found at the first ship's position, and only its
        /// presence matters, not its orientation.
        /// </summary>
        private static bool ShipsOnSameAxisSeparatedByNearDiagonal(Ship ship, Ship other, Diagonal diagonal)
        {
            return ShipsAreOnOppositeSidesOfSquare(ship, other) && (diagonal != null);
        }
        private static bool ShipsAreOnOppositeSidesOfSquare(Ship ship, Ship other)
        {
            double shipFraction;
            double otherFraction;
            // When both ships move north-south, Y fractions are compared. Every other pairing,
            // including perpendicular ones, compares X.
            if ((ship.Direction == Direction.North || ship.Direction == Direction.South) &&
                (other.Direction == Direction.North || other.Direction == Direction.South)) {
                shipFraction = Ship.GetFraction(ship.GridY);
                otherFraction = Ship.GetFraction(other.GridY);
            }
            else {
                shipFraction = Ship.GetFraction(ship.GridX);
                otherFraction = Ship.GetFraction(other.GridX);
            }
            // A fraction of exactly 0.5 is on neither half.
            var onOppositeHalves = (shipFraction < 0.5 && otherFraction > 0.5) || (shipFraction > 0.5 && otherFraction < 0.5);
            return onOppositeHalves && ShipsAreInSameSquare(ship, other);
        }
        private static bool ShipsOnSameAxisSeparatedByNearWall(Ship ship, Ship other, Func<Direction, Point, bool> wallChecker)
        {
            var point1 = ship.Position.Floor;
            var point2 = other.Position.Floor;
            // Ships in the same square, or in squares that differ in both X and Y, are not tested.
            if (ShipsAreInSameSquare(ship, other) || (point1.X != point2.X && point1.Y != point2.Y)) {
                return false;
            }
            // Only the wall on this ship's own square, on the side facing the other ship, is
            // checked, however many squares lie between them.
            if (point1.X == point2.X) {
                return (ship.Position.Y < other.Position.Y) ? wallChecker(Direction.South, ship.Position) : wallChecker(Direction.North, ship.Position);
            }
            return (ship.Position.X < other.Position.X) ? wallChecker(Direction.East, ship.Position) : wallChecker(Direction.West, ship.Position);
        }
        private static bool ShipsAreInSameSquare(Ship ship1, Ship ship2)
        {
            return ((Math.Truncate(ship1.GridX) == Math.Truncate(ship2.GridX)) && (Math.Truncate(ship1.GridY) == Math.Truncate(ship2.GridY)));
        }
        private static bool ShipsAreMovingParallel(Ship ship1, Ship ship2)
        {
            var bothEastWest = ((ship1.Direction == Direction.East) || (ship1.Direction == Direction.West)) && ((ship2.Direction == Direction.East) || (ship2.Direction == Direction.West));
            var bothNorthSouth = ((ship1.Direction == Direction.North) || (ship1.Direction == Direction.South)) && ((ship2.Direction == Direction.North) || (ship2.Direction == Direction.South));
            return (bothEastWest || bothNorthSouth);
        }
        /// <summary>
        /// Finds when the ship reaches the centre of a square holding an interactive diagonal. That
        /// square is either the current one or, with count set to 1, the square reached after
        /// travelling timeRemaining times speed. A diagonal already passed in the current square is
        /// ignored.
        /// </summary>
        private static IShipCollision FindNextDiagonalCollision(double timeRemaining, Ship ship, Func<Point, Diagonal> diagonalChecker)
        {
            var directionVector = GetDirectionVector(ship.Direction);
            var count = 0;
            Diagonal diagonal;
            if ((diagonal = diagonalChecker(ship.Position)) == null) {
                if ((diagonal = diagonalChecker(ship.Position + (directionVector * (float)(timeRemaining * ship.Speed)))) == null) {
                    return NoCollision.Instance;
                }

                ++count;
            }

            if (!diagonal.CanInteract) {
                return NoCollision.Instance;
            }

            double distance = count;
            switch (ship.Direction) {
                case Direction.South:
                case Direction.East:
                    var shipPos = (ship.Direction == Direction.East) ? ship.GridX : ship.GridY;
                    var fraction = Ship.GetFraction(shipPos);
                    if ((count == 0) && (fraction > 0.5)) {
                        return NoCollision.Instance;
                    }

                    distance += 0.5 - fraction;
                    break;

                case Direction.North:
                case Direction.West:
                    shipPos = (ship.Direction == Direction.West) ? ship.GridX : ship.GridY;
                    fraction = Ship.GetFraction(shipPos);
                    if ((count == 0) && (fraction < 0.5)) {
                        return NoCollision.Instance;
                    }

                    distance += fraction - 0.5;
                    break;
            }

            // The 0.111 offset makes the hit occur before the centre. For example, heading East at
            // GridX fraction 0.2 and speed 1 gives distance 0.3 and time 0.189. With the diagonal
            // one square on and fraction 0.8, the distance is 1 - 0.3 = 0.7 and the time is 0.589.
            var timeDelta = (distance - 0.111f) / ship.Speed;
            if (timeDelta > timeRemaining) {
                return NoCollision.Instance;
            }
            return new ShipToDiagonalCollision(ship, diagonal, timeDelta);
        }
        /// <summary>
        /// Works like FindNextDiagonalCollision but measures to the edge of the square in the
        /// direction of travel. That is 1 - fraction heading South or East, or the fraction heading
        /// North or West, plus 1 when the wall is found only at the look-ahead point.
        /// </summary>
        private static IShipCollision FindNextWallCollision(double timeRemaining, Ship ship, Func<Direction, Point, bool> wallChecker)
        {
            var directionVector = GetDirectionVector(ship.Direction);
            var count = 0;

            if (!wallChecker(ship.Direction, ship.Position)) {
                if (!wallChecker(ship.Direction, ship.Position + (directionVector * (float)(timeRemaining * ship.Speed)))) {
                    return NoCollision.Instance;
                }
                ++count;
            }

            double distance = count;
            switch (ship.Direction) {
                case Direction.South:
                case Direction.East:
                    var shipPos = (ship.Direction == Direction.East) ? ship.GridX : ship.GridY;
                    var fraction = Ship.GetFraction(shipPos);
                    distance += 1.0 - fraction;
                    break;

                case Direction.North:
                case Direction.West:
                    shipPos = (ship.Direction == Direction.West) ? ship.GridX : ship.GridY;
                    fraction = Ship.GetFraction(shipPos);
                    distance += fraction;
                    break;
            }

            // For example, heading North at GridY fraction 0.4 with speed 2 and a wall on the
            // current square gives (0.4 - 0.111) / 2 = 0.1445.
            var timeDelta = (distance - 0.111f) / ship.Speed;
            if (timeDelta > timeRemaining) {
                return NoCollision.Instance;
            }
            return new ShipToWallCollision(ship, ship.Direction, timeDelta);
        }

    }
}
