/*
 * Runs the play area of a level: it fits a grid of squares onto part of the screen, converts
 * between screen and board coordinates, and steps a screen state machine from the entrance
 * animations through play to a fade-out exit. The constructor builds every pole, wall, goal,
 * diagonal and ship. Entrance stages then move each group from its entrance list into the
 * collection used for play and drawing. With entrances skipped, this move happens at once and play
 * starts. During play each frame's time is split at ship collisions, and the static poles and
 * walls are drawn from pre-rendered textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.Collections;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.Physics;
using Dalrovo.Zoing.UI;
using Device = Dalrovo.MediaFramework.Device;

namespace Dalrovo.Zoing.Screens
{
	public abstract class BoardScreen : Screen
	{
		/// <summary>
		/// Picks which axis limits the scale: true when the board, with its margin, has a larger
		/// width-to-height ratio than the screen area given to it.
		/// </summary>
		private readonly bool _boardIsWiderThanBoardArea;
		/// <summary>
		/// Screen position of board point (0,0). The margin is added to it, so a quarter square of
		/// padding sits before the first square.
		/// </summary>
		private readonly Point _originOfBoardInScreen;
		private readonly Size _outerBoardSize;
		/// <summary>
		/// Screen pixels per board square. It is the single scale factor shared by ScreenToBoard,
		/// BoardToScreen and the cached ship textures.
		/// </summary>
		private readonly float _screenToBoardRatio;
		private readonly Pole.EntranceAnimation _poleEntranceAnimation;

		/// <summary>
		/// Wall positions keyed by grid cell: a horizontal entry is the north edge of that cell and
		/// a vertical entry is its west edge. WallExists looks up these sets.
		/// </summary>
		private readonly HashSet<Point> _wallsHorizontal, _wallsVertical;

		private readonly Finger _finger;
		private readonly ShipCollisionLog _collisionLog;
		private readonly AnimationSequenceType _animationSequenceType;
		private readonly Dictionary<string, IGraphicElement> _shipCache;

		private readonly bool _skipEntrances;
		/// <summary>
		/// Each widget group lives first in an entrance list and later in its live collection. An
		/// entrance list is set to null once its group has been moved, so only one of the pair is
		/// used at a time.
		/// </summary>
		private List<Pole> _entrancePoles;
		private List<Pole> _ungroupedPoles;
		private List<Wall> _entranceWalls;
		private List<Wall> _ungroupedWalls;
		private List<Goal> _entranceGoals;
		/// <summary>
		/// One pre-rendered image of all poles and walls for each animation sequence frame. It is
		/// null until DoEntranceFinish builds it, and while it is null the poles and walls are
		/// drawn one by one.
		/// </summary>
		private Symbol[] _groupedWidgets;
		private List<Diagonal> _entranceDiagonals;
		/// <summary>
		/// Diagonals placed while play is running wait here until no ship covers their square. Only
		/// then does ResolvePendingDiagonals move them into Diagonals.
		/// </summary>
		private WidgetDictionary<Diagonal> _pendingDiagonals;
		private List<Ship> _entranceShips;
		private Symbol _shade;
		private int _frameCount;
		private int _entrancePolesStart;
		private int _entranceFinishStart;
		private int _animationSequenceFrames;
		private int _groupedWidgetsFrame;
		private TextString _fpsString;

		public abstract bool CanPause { get; }

		#region Constructor

		/// <summary>
		/// The board fills an area of the screen given as fractions. The outer board size adds half
		/// a square to each dimension, a quarter on every side. For a 1000x600 screen, a full area
		/// and a 7x5 board: the outer size is 7.5x5.5, ratio 1.36, against 1.67 for the area.
		/// Height therefore limits the scale, giving 600/5.5 ≈ 109.1 pixels per square.
		/// </summary>
		protected BoardScreen(BoardInfo info, bool skipEntrances, bool showFinger)
			: base(info.ResourceProvider)
		{
			ResourceProvider.Logger.LogDebug("new " + typeof(BoardScreen).Name, true);
			State = ScreenState.EntranceStart;
			BoardSize = new Size(info.Width, info.Height);
			BoardSizeInPixels = new Size(ScreenSize.Width * info.AreaForBoard.Width, ScreenSize.Height * info.AreaForBoard.Height);
			_outerBoardSize = new Size(BoardSize.Width + .5f, BoardSize.Height + .5f);
			_boardIsWiderThanBoardArea = _outerBoardSize.WidthToHeightRatio > BoardSizeInPixels.WidthToHeightRatio;
			_screenToBoardRatio = CalculateScreenToBoardRatio(ScreenSize, _boardIsWiderThanBoardArea, _outerBoardSize, info.AreaForBoard);
			_originOfBoardInScreen = CalculateOriginOfBoardInScreen(ScreenSize, _screenToBoardRatio, _outerBoardSize, info.AreaForBoard);
			// The viewport spans the whole screen in board units, so its left and top can be
			// negative when the board is centred with space around it.
			ScreenSizeInBoardUnits = ScreenSize / _screenToBoardRatio;
			CenterOfScreenInBoardUnits = ScreenToBoard(ScreenSize.ToPoint() / 2);
			OrthographicCoordinates = new Rectangle(ScreenToBoard(Point.Zero), ScreenSizeInBoardUnits);

			ResourceProvider.GraphicsManager.InitializeViewport((int)ScreenSize.Width, (int)ScreenSize.Height, OrthographicCoordinates);
			AudioProvider = new AudioProvider(ResourceProvider.AudioSampleProvider, AdjustSamplePosition, BoardSize.Width);
			// The listener sits above the board centre, at a height of half the board height.
			ResourceProvider.AudioManager.SetListenerPosition(new Point3D(BoardSize.Width / 2, BoardSize.Height / 2, BoardSize.Height / 2));

			_skipEntrances = skipEntrances;
			_frameCount = 0;
			// The cast from an int depends on the enum's values being consecutive integers with
			// None at zero. Next(count - 1) + 1 then gives 1 to count - 1.
			_poleEntranceAnimation = (Pole.EntranceAnimation)(_skipEntrances ? 0 : Constants.Random.Next(typeof(Pole.EntranceAnimation).GetEnumValues().Length - 1) + 1); // Omit None
			_ungroupedPoles = new List<Pole>();
			_entrancePoles = InitializePoles(info.PolePositions, _poleEntranceAnimation);

			_entranceWalls = new List<Wall>();
			// A WallInfo whose mask has both North and West produces two Wall widgets, one
			// horizontal and one vertical.
			_entranceWalls.AddRange(info.Walls.Where(c => c.Mask.HasFlag(WallInfo.WallMask.North)).Select(c => new Wall(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Wall), c.Position, true, _skipEntrances)));
			_entranceWalls.AddRange(info.Walls.Where(c => c.Mask.HasFlag(WallInfo.WallMask.West)).Select(c => new Wall(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Wall), c.Position, false, _skipEntrances)));
			_wallsHorizontal = new HashSet<Point>(info.Walls.Where(c => c.Mask.HasFlag(WallInfo.WallMask.North)).Select(c => c.Position));
			_wallsVertical = new HashSet<Point>(info.Walls.Where(c => c.Mask.HasFlag(WallInfo.WallMask.West)).Select(c => c.Position));

			_entranceGoals = new List<Goal>(info.Goals.Select(c => new Goal(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.GoalPending), ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.GoalAchieved), AudioProvider, c)));
			_entranceShips = new List<Ship>(info.Ships.Select(c => new Ship(AddAnimationElement, GetShipGraphic(c.ShipType), c, !_skipEntrances, GetShipAndTailCompositeTexture, AudioProvider)));
			_shipCache = new Dictionary<string, IGraphicElement>();

			_pendingDiagonals = new WidgetDictionary<Diagonal>();
			_entranceDiagonals = new List<Diagonal>(info.Diagonals.Select(c => new Diagonal(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Diagonal), AudioProvider, c)));

			Collisions = new WidgetSet<Collision>();

			_collisionLog = new ShipCollisionLog(20);

			_finger = showFinger ? CreateFinger() : null;

			// With entrances skipped, every group moves straight into its live collection and the
			// state jumps to Main. The Animate loop therefore never runs the entrance stages. With
			// a single sequence frame, the grouped-frame index stays at zero.
			if (_skipEntrances)
			{
				_animationSequenceType = AnimationSequenceType.None;
				_animationSequenceFrames = 1;

				_ungroupedPoles = _entrancePoles;
				_entrancePoles = null;

				_ungroupedWalls = _entranceWalls;
				_entranceWalls = null;

				Goals = new WidgetDictionary<Goal>();
				foreach (Goal goal in _entranceGoals)
					Goals.Add(goal.Position.Floor, goal);

				Diagonals = new WidgetDictionary<Diagonal>();
				foreach (Diagonal diagonal in _entranceDiagonals)
					Diagonals.Add(diagonal.Position, diagonal);
				_entranceDiagonals = null;

				Ships = new WidgetSet<Ship>();
				foreach (Ship ship in _entranceShips)
					Ships.Add(ship);
				_entranceShips = null;

				_entranceGoals = null;

				State = ScreenState.Main;
			}
			else
			{
				// Taken from the texture factory so that RenderWidgetGroups prepares exactly as
				// many grouped images as UpdateGroupedWidgetsFrame can choose from.
				_animationSequenceType = ResourceProvider.TextureFactory.AnimationSequenceType;
				_animationSequenceFrames = ResourceProvider.TextureFactory.FramesPerSequence;
			}
		}

		/// <summary>
		/// Scales by whichever axis is tighter, so the whole outer board fits inside the area.
		/// </summary>
		private static float CalculateScreenToBoardRatio(Size screenSize, bool boardIsWiderThanBoardArea, Size outerBoardSize, Rectangle screenToUse)
		{
			return boardIsWiderThanBoardArea ? screenSize.Width * screenToUse.Width / outerBoardSize.Width : screenSize.Height * screenToUse.Height / outerBoardSize.Height;
		}

		/// <summary>
		/// Centres the scaled outer board in the area and then moves in by a quarter square.
		/// Continuing the 1000x600 example: vertical offset (600 - 5.5*109.1)/2 + 27.3 = 27.3 and
		/// horizontal offset (1000 - 818.2)/2 + 27.3 = 118.2.
		/// </summary>
		private static Point CalculateOriginOfBoardInScreen(Size screenSize, float screenToBoardRatio, Size outerBoardSize, Rectangle screenToUse)
		{
			Point origin = new Point(screenSize.Width * screenToUse.Left, screenSize.Height * screenToUse.Top);
			float verticalOffset = (screenSize.Height * screenToUse.Height - outerBoardSize.Height * screenToBoardRatio) / 2 + .25f * screenToBoardRatio;
			float horizontalOffset = (screenSize.Width * screenToUse.Width - outerBoardSize.Width * screenToBoardRatio) / 2 + .25f * screenToBoardRatio;
			return new Point(origin.X + horizontalOffset, origin.Y + verticalOffset);
		}

		/// <summary>
		/// Builds each pole with a start point and a final point chosen for the animation. The
		/// order of the returned list is the order in which DoEntrancePoles releases poles for the
		/// staggered animations. One random spin direction is shared by all poles.
		/// </summary>
		private List<Pole> InitializePoles(IEnumerable<Point> finalPositions, Pole.EntranceAnimation animation)
		{
			IEnumerable<Tuple<Point, Point>> points = null;

			switch (animation)
			{
				case Pole.EntranceAnimation.None:
					points = finalPositions.Select(point => new Tuple<Point, Point>(point, point));
					break;

				case Pole.EntranceAnimation.FlyIn:
					// Bounds lie a full board width or height beyond the visible edges, so
					// starting positions along the outer edges are placed well off screen.
					float minX = ScreenToBoard(Point.Zero).X - .5f - BoardSize.Width;
					float maxX = ScreenToBoard(new Point(ScreenSize.Width, 0)).X + .5f + BoardSize.Width;
					float minY = ScreenToBoard(Point.Zero).Y - .5f - BoardSize.Height;
					float maxY = ScreenToBoard(new Point(0, ScreenSize.Height)).Y + .5f + BoardSize.Height;
					// Each pole flips a coin. Heads starts it at the top or bottom bound at a
					// random X; tails starts it at the left or right bound at a random Y.
					points = finalPositions
					         .Select(finish => new { finish, aboveOrBelow = Constants.Random.Next(2) == 0 })
					         .Select(preX => new { preX.finish, preX.aboveOrBelow, startX = preX.aboveOrBelow ? (float)Constants.Random.NextDouble() * maxX : Constants.Random.Next(2) == 0 ? minX : maxX })
					         .Select(x => new { x, startY = x.aboveOrBelow ? Constants.Random.Next(2) == 0 ? minY : maxY : (float)Constants.Random.NextDouble() * maxY })
					         .Select(preY => new Tuple<Point, Point>(new Point(preY.x.startX, preY.startY), preY.x.finish));
					break;

				case Pole.EntranceAnimation.Pulse:
					points = Randomize(finalPositions.Select(point => new Tuple<Point, Point>(point, point)));
					break;

				case Pole.EntranceAnimation.Rain:
					// Poles fall from just beyond the screen edge that is currently "up". Each
					// keeps its final coordinate on the other axis, so it moves in a straight
					// line.
					Device.Orientation orientation = ResourceProvider.CurrentOrientation;
					float start;
					switch (orientation)
					{
						case Device.Orientation.Landscape:
						default:
							start = ScreenToBoard(Point.Zero).Y - 1;
							break;
						case Device.Orientation.Portrait:
							start = ScreenToBoard(ScreenSize.ToPoint()).Y + 1;
							break;
							// These are correct. The device landscape left is actually landscape right.
						case Device.Orientation.LandscapeLeft:
							start = ScreenToBoard(ScreenSize.ToPoint()).X + 1;
							break;
						case Device.Orientation.LandscapeRight:
							start = ScreenToBoard(Point.Zero).X - 1;
							break;
					}

					points = Randomize(finalPositions.Select(finish => new {finish, start}).Select(x => new Tuple<Point, Point>((orientation == Device.Orientation.LandscapeLeft || orientation == Device.Orientation.LandscapeRight) ? new Point(x.start, x.finish.Y) : new Point(x.finish.X, x.start), x.finish)));
					break;

				case Pole.EntranceAnimation.Split:
					// Neighbouring squares start at their shared midpoint and split apart. X = 2
					// starts at 2.5 and X = 3 also starts at 2.5, and the same pairing applies on
					// Y.
					points = finalPositions
					         .Select(point => new {point, midX = point.X + (point.X % 2 == 0 ? .5f : -.5f)})
					         .Select(x => new {x, midY = x.point.Y + (x.point.Y % 2 == 0 ? .5f : -.5f)})
					         .Select(x => new Tuple<Point, Point>(new Point(x.x.midX, x.midY), x.x.point));
					break;

				case Pole.EntranceAnimation.Starburst:
					Point starburstStart = new Point((float)Constants.Random.NextDouble() * ScreenSizeInBoardUnits.Width - ScreenToBoard(Point.Zero).X, (float)Constants.Random.NextDouble() * ScreenSizeInBoardUnits.Height - ScreenToBoard(Point.Zero).Y);
					points = Randomize(finalPositions.Select(point => new Tuple<Point, Point>(starburstStart, point)));
					break;

				case Pole.EntranceAnimation.SwirlOut:
					// Every pole starts at the board centre.
					Point relativeCenter = BoardSize.ToPoint() / 2;
					points = Randomize(finalPositions.Select(point => new Tuple<Point, Point>(relativeCenter, point)));
					break;

				default:
					throw new InvalidOperationException("Unknown Entrance Animation " + animation);
			}

			bool clockwise = Constants.Random.Next(0, 2) == 0;
			return new List<Pole>(points.Select(point => new Pole(AddAnimationElement, animation, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Pole), point.Item1, point.Item2, BoardSize.ToPoint() / 2, clockwise)));
		}

		/// <summary>
		/// Draws items without replacement in random order. It returns a new list and leaves the
		/// input unchanged.
		/// </summary>
		private static IEnumerable<T> Randomize<T>(IEnumerable<T> poles)
		{
			List<T> list = new List<T>(poles), result = new List<T>();
			while (list.Count > 0)
			{
				int i = Constants.Random.Next(list.Count);
				result.Add(list[i]);
				list.RemoveAt(i);
			}

			return result;
		}

		#endregion

		#region Board Coordinates

		// Board size represents the number of squares in the board, so board size is an integer.
		// Board size in pixels sometimes represents the location of a point relative to the origin of board in screen, so it's a decimal number.
		// Board size in pixels sometimes represents the size of the board in board space, so it's an integer.
		// Board size in pixels sometimes represents the size of the board in screen space, so it's a decimal.
		// Screen size represents all the pixels, so it's a decimal.
		// Screen size in board units is a decimal. Board units are turned into pixels on the texture, so until after rendering the texture, board units are fractional.

		///<summary>The size in pixels of the screen area used for the board.</summary>
		protected Size BoardSizeInPixels { get; }

		///<summary>The number of squares on the gameboard.</summary>
		public Size BoardSize { get; }

		///<summary>The screen size expressed in board units.</summary>
		protected Size ScreenSizeInBoardUnits { get; }

		///<summary>The center of the screen expressed in board units.</summary>
		protected Point CenterOfScreenInBoardUnits { get; }

		/// <summary>
		/// Inverse of BoardToScreen. With ratio 109.1 and origin (118.2, 27.3), screen point
		/// (227.3, 136.4) maps to board point (1, 1).
		/// </summary>
		public Point ScreenToBoard(Point point)
		{
			return (point - _originOfBoardInScreen) / _screenToBoardRatio;
		}

		public Point BoardToScreen(Point point)
		{
			return point * _screenToBoardRatio + _originOfBoardInScreen;
		}

		/// <summary>
		/// Maps the device orientation to the board direction that points down on screen;
		/// unrecognised orientations are treated as Landscape.
		/// </summary>
		protected Direction GetDownDirection()
		{
			switch (ResourceProvider.CurrentOrientation)
			{
				case Device.Orientation.Portrait:
					return Direction.North;
				case Device.Orientation.Landscape:
				default:
					return Direction.South;
				case Device.Orientation.LandscapeLeft:
					return Direction.West;
				case Device.Orientation.LandscapeRight:
					return Direction.East;
			}
		}
		#endregion

		#region Diagonals

		public ScreenState State { get; private set; }

		protected WidgetDictionary<Diagonal> Diagonals { get; private set; }

		/// <summary>
		/// A new diagonal at a position replaces any pending one already there. It stays pending
		/// and is not used for collisions until ResolvePendingDiagonals commits it.
		/// </summary>
		internal void AddDiagonal(DiagonalInfo info)
		{
			Diagonal diagonal = new Diagonal(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Diagonal), AudioProvider, info);
			_pendingDiagonals[info.Position] = diagonal;
			diagonal.IsPending = true;
		}

		/// <summary>
		/// Runs once per Animate. A pending diagonal that a ship still covers carries over to the
		/// next frame. An uncovered one is committed unless a live diagonal already holds that
		/// square; in that case it is not kept.
		/// </summary>
		private void ResolvePendingDiagonals()
		{
			WidgetDictionary<Diagonal> newDiagonals = new WidgetDictionary<Diagonal>();

			foreach (Diagonal diagonal in _pendingDiagonals)
			{
				if (AnyShipsOverlapDiagonal(diagonal))
					newDiagonals.Add(diagonal.Position, diagonal);
				else if (!Diagonals.ContainsKey(diagonal.Position))
				{
					diagonal.IsPending = false;
					Diagonals.Add(diagonal.Position, diagonal);
				}
			}

			_pendingDiagonals = newDiagonals;
		}

		/// <summary>
		/// Tests the centre of the diagonal's square, as a zero-radius circle, against a circle of
		/// radius .111 around each ship's grid position.
		/// </summary>
		private bool AnyShipsOverlapDiagonal(Diagonal diagonal)
		{
			double x = diagonal.Position.X + .5;
			double y = diagonal.Position.Y + .5;
			return Ships.Where(ship => ShipCollisionDetector.CirclesOverlap(x, y, 0, ship.GridX, ship.GridY, .111f)).Any();
		}

		protected DiagonalMarker DiagonalStart { get; set; }

		protected DiagonalMarker DiagonalFinish { get; set; }

		#endregion

		#region Ships

		protected WidgetSet<Ship> Ships { get; private set; }

		internal void AddShip(ShipInfo info)
		{
			Ships.Add(new Ship(AddAnimationElement, GetShipGraphic(info.ShipType), info, !_skipEntrances, GetShipAndTailCompositeTexture, AudioProvider));
		}

		/// <summary>
		/// Ship and tail composite textures are cached by ship type and speed, so each combination
		/// is rendered only once. The sprite is drawn at screen scale: ratio pixels wide and length
		/// times ratio pixels high, rounded up. The second callback restores the full-screen
		/// viewport afterwards. With ratio 109.1 and length 2.5 this gives 109x273 pixels, and
		/// scaling by 1/ratio returns it to 1 x 2.5 board units.
		/// </summary>
		private IGraphicElement GetShipAndTailCompositeTexture(ShipType type, double speed, TimeSpan tailLength)
		{
			IGraphicElement texture;
			string key = "Ship " + type + " " + speed; // TailLength is implied by ship type.
			if (!_shipCache.TryGetValue(key, out texture))
			{
				Tuple<int, Action> info = Ship.GetRenderInfo(AddAnimationElement, GetShipGraphic(type), type, speed, tailLength);
				int widthInPixels = (int)_screenToBoardRatio;
				int heightInPixels = (int)Math.Ceiling(info.Item1 * _screenToBoardRatio);
				texture = ResourceProvider.TextureFactory.RenderToTexture(key,
				                                                          () =>
				                                                          {
					                                                          ResourceProvider.GraphicsManager.InitializeViewport(widthInPixels, heightInPixels, new Rectangle(0, 0, 1, info.Item1));
					                                                          ResourceProvider.GraphicsManager.ClearScreen();
					                                                          info.Item2();
					                                                          ResourceProvider.GraphicsManager.Render(true);
				                                                          }, // This renders a sprite with the appropriate size that's drawn facing right on a box with dimensions 1 x info.Item1.
				                                                          () => { ResourceProvider.GraphicsManager.InitializeViewport((int)ScreenSize.Width, (int)ScreenSize.Height, OrthographicCoordinates); },
				                                                          widthInPixels,
				                                                          heightInPixels); // This renders Ship & Tail Composite Texture to a scaled RenderTargetTexture.
				texture.ScaleBy(1 / _screenToBoardRatio); // This scales the texture to 1 x info.Item1.
				_shipCache.Add(key, texture);
			}

			return texture;
		}

		protected IGraphicElement GetShipGraphic(ShipType shipType)
		{
			switch (shipType)
			{
				case ShipType.Hero:
					return ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.ShipHero);
				case ShipType.Ice:
					return ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.ShipIce);
				case ShipType.Fire:
					return ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.ShipFire);
				default:
					// Any ship type other than these three has no texture and throws.
					throw new ArgumentOutOfRangeException("shipType", "The given ShipType was not recognized.");
			}
		}

		protected WidgetDictionary<Goal> Goals { get; private set; }

		protected WidgetSet<Collision> Collisions { get; private set; }

		#endregion

		#region Animation

		/// <summary>
		/// The loop repeats until a pass leaves the state unchanged, so several stages that finish
		/// at once all advance within one frame. Grouped-frame selection, the base animation,
		/// diagonal resolution and the frame counter then run exactly once per call.
		/// </summary>
		public override void Animate()
		{
			ScreenState startState;
			do
			{
				startState = State;
				switch (State)
				{
					case ScreenState.EntranceStart:
						DoEntranceStart();
						ResourceProvider.Logger.LogDebug("Starting ScreenState.EntranceStart", true);
						State = ScreenState.EntrancePoles;
						break;

					case ScreenState.EntrancePoles:
						if (DoEntrancePoles())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.EntranceWalls", true);
							State = ScreenState.EntranceWalls;
						}
						break;

					case ScreenState.EntranceWalls:
						if (DoEntranceWalls())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.EntranceGoals", true);
							State = ScreenState.EntranceGoals;
						}
						break;

					case ScreenState.EntranceGoals:
						if (DoEntranceGoals())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.EntranceShips", true);
							State = ScreenState.EntranceShips;
						}
						break;

					case ScreenState.EntranceShips:
						if (DoEntranceShips())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.EntranceFinish", true);
							State = ScreenState.EntranceFinish;
						}
						break;

					case ScreenState.EntranceFinish:
						if (DoEntranceFinish())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.Main", true);
							State = ScreenState.Main;
						}
						break;

					case ScreenState.Main:
						if (DoMain())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.Postgame", true);
							State = ScreenState.Postgame;
						}
						break;

					case ScreenState.Postgame:
						if (DoPostgame())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.Exit", true);
							State = ScreenState.Exit;
						}
						break;

					case ScreenState.Exit:
						if (DoExit())
						{
							ResourceProvider.Logger.LogDebug("Starting ScreenState.Exited", true);
							State = ScreenState.Exited;
						}
						break;
				}
			}
			while (startState != State);

			UpdateGroupedWidgetsFrame();
			base.Animate();

			ResolvePendingDiagonals();

			_frameCount++;
		}

		protected virtual void DoEntranceStart()
		{
		}

		/// <summary>
		/// Releases poles from the entrance list into the drawn list and reports whether the pole
		/// stage is done. Zero in the start field means "not yet recorded".
		/// </summary>
		protected virtual bool DoEntrancePoles()
		{
			if (_entrancePolesStart == 0)
				_entrancePolesStart = _frameCount;

			bool entranceFinished = false;
			switch (_poleEntranceAnimation)
			{
				case Pole.EntranceAnimation.None:
					foreach (Pole pole in _entrancePoles)
						_ungroupedPoles.Add(pole);
					_entrancePoles.Clear();
					entranceFinished = true;
					break;

				case Pole.EntranceAnimation.Pulse:
				case Pole.EntranceAnimation.Rain:
				case Pole.EntranceAnimation.Starburst:
					if (_entrancePoles.Count > 0)
					{
						// Fraction of the entrance time elapsed, counting 60 frames per second.
						// With 10 poles, a 2-second duration and 30 frames elapsed: percent =
						// 0.25, so 10*0.25 - 0 = 2 poles move on this frame.
						double percent = (_frameCount - _entrancePolesStart) / 60d / _entrancePoles.First().EntranceDuration.TotalSeconds;
						for (int i = (int)((_ungroupedPoles.Count + _entrancePoles.Count) * percent) - _ungroupedPoles.Count; i > 0 && _entrancePoles.Count > 0; i--)
						{
							Pole pole = _entrancePoles.First();
							_entrancePoles.Remove(pole);
							_ungroupedPoles.Add(pole);
						}
					}

					// The stage ends when every pole has been released and the last one released
					// has finished its own animation.
					entranceFinished = _entrancePoles.Count == 0 && _ungroupedPoles.Last().EntranceComplete;
					break;

				case Pole.EntranceAnimation.FlyIn:
				case Pole.EntranceAnimation.Split:
				case Pole.EntranceAnimation.SwirlOut:
					// These animations move all poles together, so all are released at once and
					// the stage waits for the last pole to finish.
					foreach (Pole pole in _entrancePoles)
						_ungroupedPoles.Add(pole);
					_entrancePoles.Clear();
					entranceFinished = _ungroupedPoles.Last().EntranceComplete;
					break;

				default:
					throw new InvalidOperationException("Unknown Entrance Animation " + _poleEntranceAnimation);
			}
			return entranceFinished;
		}

		/// <summary>
		/// The null check lets this run again after a skipped entrance has already moved the walls.
		/// </summary>
		protected virtual bool DoEntranceWalls()
		{
			if (_ungroupedWalls == null)
			{
				_ungroupedWalls = _entranceWalls;
				_entranceWalls = null;
			}

			return true;
		}

		protected virtual bool DoEntranceGoals()
		{
			if (Goals == null)
			{
				Goals = new WidgetDictionary<Goal>();
				foreach (Goal goal in _entranceGoals)
					Goals.Add(goal.Position.Floor, goal);
				_entranceGoals = null;
			}

			return true;
		}

		/// <summary>
		/// Diagonals and ships appear together in this stage; each is guarded so the move happens
		/// only once.
		/// </summary>
		protected virtual bool DoEntranceShips()
		{
			if (Diagonals == null)
			{
				Diagonals = new WidgetDictionary<Diagonal>();
				foreach (Diagonal diagonal in _entranceDiagonals)
					Diagonals.Add(diagonal.Position, diagonal);
				_entranceDiagonals = null;
			}

			if (Ships == null)
			{
				Ships = new WidgetSet<Ship>();
				foreach (Ship ship in _entranceShips)
					Ships.Add(ship);
				_entranceShips = null;
			}

			return true;
		}

		/// <summary>
		/// Holds for 60 frames after the stage starts, then bakes the poles and walls into grouped
		/// textures and drops the individual lists. When entrances are skipped it finishes at once
		/// and builds no grouped textures.
		/// </summary>
		protected virtual bool DoEntranceFinish()
		{
			if (_entranceFinishStart == 0)
				_entranceFinishStart = _frameCount;

			bool finished = _skipEntrances || _frameCount > _entranceFinishStart + 60;
			if (finished && !_skipEntrances)
			{
				_groupedWidgets = RenderWidgetGroups(_ungroupedPoles, _ungroupedWalls);
				_ungroupedPoles = null;
				_ungroupedWalls = null;
			}

			return finished;
		}

		/// <summary>
		/// Splits one frame's time into pieces at each collision. Ships advance to the next
		/// collision, it is resolved, and the search repeats on the time left. A collision at 0.3
		/// advances ships by 0.3 and leaves 0.7. A hero ship landing on a pending goal marks it
		/// achieved. Once a completion action is set, the markers are removed and the state moves
		/// on.
		/// </summary>
		protected virtual bool DoMain()
		{
			if (CompletionAction != GameCompletionAction.None)
			{
				RemoveDiagonalMarkers();
				return true;
			}

			try
			{
				double timeRemaining = 1;
				while (timeRemaining > 0)
				{
					IShipCollision collision = ShipCollisionDetector.FindNextCollision(timeRemaining, Ships, GetDiagonal, WallExists);
					_collisionLog.LogCollisionEvent(_frameCount, timeRemaining, collision, Ships);

					double fullTimeToCollision = collision == NoCollision.Instance ? timeRemaining : collision.Time;
					timeRemaining -= fullTimeToCollision;

					// Ships that have disappeared are gathered first and removed after the loop,
					// because removing them while iterating Ships would break the enumeration.
					List<Ship> disappearingShips = new List<Ship>();
					foreach (Ship ship in Ships)
					{
						if (ship.HasDisappeared)
							disappearingShips.Add(ship);
						else
						{
							ship.AdvanceBy(fullTimeToCollision);
							Goal goal;
							if (Goals.TryGetValue(ship.Position.Floor, out goal) && goal.State == GoalState.Pending && ship.ShipType == ShipType.Hero)
								goal.State = GoalState.Achieved;
						}
					}

					foreach (Ship ship in disappearingShips)
						Ships.Remove(ship);

					if (collision != NoCollision.Instance)
					{
						Point position = collision.Ship.ResolveCollision(collision, Ships);

						Collisions.Add(new Collision(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Collision), AudioProvider, position));
					}
				}
			}
			catch (Exception ex)
			{
				// The collision log is attached to the logged error so the sequence of events
				// leading to it can be read back. The exception is then rethrown.
				string allCollisionEvents = string.Join(Environment.NewLine, _collisionLog.CollisionEvents.Select(c => c.ToString()));
				ResourceProvider.Logger.LogException(new Exception(allCollisionEvents, ex));
				throw;
			}

			// Keeps only collision effects that are still rendering, so finished ones drop out.
			Collisions = new WidgetSet<Collision>(Collisions.Where(item => item.Rendering));

			return true;
		}

		protected virtual bool DoPostgame()
		{
			return true;
		}

		/// <summary>
		/// Creates a black square 1.1 times the screen size over everything and fades its alpha
		/// from 0 to 1. The ad is hidden, and the state advances, only once the fade has fully
		/// completed.
		/// </summary>
		protected virtual bool DoExit()
		{
			if (_shade == null)
			{
				_shade = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.SolidSquare), new Color(0, 0, 0, 1), new Rectangle(1.1f * ScreenSizeInBoardUnits, CenterOfScreenInBoardUnits), () => Direction.South, false);
				_shade.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
			}

			if (_shade.Alpha.PercentAnimated == 1)
				ResourceProvider.AdManager.HideAd();

			return _shade.Alpha.PercentAnimated == 1;
		}

		#endregion

		#region Rendering

		private TextString CreateFpsTextString()
		{
			return new TextString(AddAnimationElement, ResourceProvider.TextureFactory.GetCharacter, new Rectangle(ScreenSizeInBoardUnits / 3, CenterOfScreenInBoardUnits), Constants.ColorFps, GetDownDirection, TextString.RotationMethod.AllText);
		}

		/// <summary>
		/// The finger is placed centred one diameter beyond the far corner of the board. A
		/// zero-length animation to that same centre, followed by one Tick, settles its bounds
		/// immediately.
		/// </summary>
		protected Finger CreateFinger()
		{
			Size diameter = Size.One * ScreenSizeInBoardUnits.Height * .75f; // (Board coordinates.)
			Rectangle rect = new Rectangle(diameter, new Point(BoardSize.Width + diameter.Width, BoardSize.Height + diameter.Height));
			Finger finger = new Finger(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Finger), ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Collision), GetDownDirection, rect);

			finger.BeginAnimation(finger.Bounds.Value.Center, finger.Bounds.Value.Center, false, 0, null, null);
			finger.Tick(); // Duration must be zero.
			return finger;
		}

		/// <summary>
		/// Touches are ignored once a completion action is set. Otherwise the screen points are
		/// converted to board coordinates before reaching HandleBoardTouch.
		/// </summary>
		public void HandleTouch(Point start, Point finish, bool finished)
		{
			if (CompletionAction == GameCompletionAction.None)
				HandleBoardTouch(ScreenToBoard(start), ScreenToBoard(finish), finished);
		}

		/// <summary>
		/// Compares squared distance with 0.2 squared, avoiding a square root. A move of (0.1, 0.1)
		/// gives 0.02 &lt; 0.04, so it counts as a tap.
		/// </summary>
		public static bool IsTap(Point start, Point finish)
		{
			Point difference = finish - start;
			return difference.X * difference.X + difference.Y * difference.Y < .2 * .2; // (Board coordinates.)
		}

		/// <summary>
		/// A finished touch snaps the finger to the end point. During a touch, if the finger is
		/// idle, not already touching, and not already at the start point, it first animates from
		/// its previous position to the start and then plays a touching animation there. Otherwise
		/// it simply follows the touch.
		/// </summary>
		protected virtual void HandleBoardTouch(Point start, Point finish, bool finished)
		{
			if (_finger != null)
			{
				if (finished)
				{
					_finger.BeginAnimation(finish, finish, false, 0, null, null);
					_finger.Bounds.SetValue(new Rectangle(finish, _finger.Bounds.Value.Size));
				}
				else if (!_finger.IsBeingAnimated)
				{
					if (!_finger.IsTouchingScreen && _finger.Bounds.TargetValue.Center != start)
					{
						Action action = () => { _finger.BeginAnimation(_finger.Bounds.TargetValue.Center, _finger.Bounds.TargetValue.Center, true, 0, null, null); };
						_finger.BeginAnimation(_finger.Bounds.PreviousValue.Center, start, false, 60, null, action);
						_finger.Bounds.SetPercent(60, 54);
					}
					else
						_finger.Bounds.SetValue(new Rectangle(finish, _finger.Bounds.Value.Size));
				}
			}
		}

		#endregion

		#region Other

		public GameCompletionAction CompletionAction { get; protected set; }

		protected void RemoveDiagonalMarkers()
		{
			if (DiagonalStart != null)
			{
				DiagonalStart.Remove();
				DiagonalStart = null;
			}

			if (DiagonalFinish != null)
			{
				DiagonalFinish.Remove();
				DiagonalFinish = null;
			}
		}

		/// <summary>
		/// Returns null when no diagonal is at the square, when it cannot interact, or when it has
		/// disappeared. A disappeared diagonal is also removed from the dictionary at this point.
		/// </summary>
		private Diagonal GetDiagonal(Point gridPosition)
		{
			Diagonal diagonal;
			if (Diagonals.TryGetValue(gridPosition.Floor, out diagonal))
			{
				if (!diagonal.CanInteract)
					return null;
				if (diagonal.HasDisappeared)
				{
					Diagonals.Remove(diagonal.Position);
					return null;
				}
			}

			return diagonal;
		}

		/// <summary>
		/// Horizontal walls are stored as the north edges of cells, so the south edge of (x, y) is
		/// the north edge of (x, y+1). Likewise the east edge of (x, y) is the west edge of (x+1,
		/// y).
		/// </summary>
		private bool WallExists(Direction direction, Point gridPosition)
		{
			switch (direction)
			{
				case Direction.North:
				default:
					return _wallsHorizontal.Contains(gridPosition.Floor);
				case Direction.South:
					return _wallsHorizontal.Contains(gridPosition.Floor + new Point(0, 1));
				case Direction.East:
					return _wallsVertical.Contains(gridPosition.Floor + new Point(1, 0));
				case Direction.West:
					return _wallsVertical.Contains(gridPosition.Floor);
			}
		}
		#endregion

		/// <summary>
		/// Widgets are yielded in a fixed layer order, from subclass lower widgets up to the exit
		/// shade. The null checks cover the entrance stages, when Goals, Diagonals and Ships are
		/// created only as their stage is reached. Once grouped textures exist, the single image
		/// for the current frame replaces all poles and walls.
		/// </summary>
		protected sealed override IEnumerable<Widget> WidgetsToRender
		{
			get
			{
				foreach (Widget widget in LowerWidgetsToRender)
					yield return widget;

				if (Goals != null)
					foreach (Goal widget in Goals)
						yield return widget;

				if (Diagonals != null)
					foreach (Diagonal widget in Diagonals)
						yield return widget;

				foreach (Diagonal widget in _pendingDiagonals)
					yield return widget;

				if (_groupedWidgets == null)
				{
					if (_ungroupedWalls != null)
						foreach (Wall widget in _ungroupedWalls)
							yield return widget;

					foreach (Pole widget in _ungroupedPoles)
						yield return widget;
				}
				else
					yield return _groupedWidgets[_groupedWidgetsFrame];

				if (DiagonalStart != null)
					yield return DiagonalStart;

				if (DiagonalFinish != null)
					yield return DiagonalFinish;

				if (Ships != null)
					foreach (Ship widget in Ships)
						yield return widget;

				foreach (Collision widget in Collisions)
					yield return widget;

				foreach (Widget widget in UpperWidgetsToRender)
					yield return widget;

				if (_fpsString != null)
					yield return _fpsString;

				if (_finger != null)
					yield return _finger;

				if (_shade != null)
					yield return _shade;
			}
		}

		/// <summary>
		/// With a Random sequence type, the grouped image changes to a random frame on each
		/// Animate; otherwise frame 0 is always used.
		/// </summary>
		private void UpdateGroupedWidgetsFrame()
		{
			switch (_animationSequenceType)
			{
				case AnimationSequenceType.None:
				default:
					_groupedWidgetsFrame = 0;
					break;

				case AnimationSequenceType.Random:
					_groupedWidgetsFrame = Constants.Random.Next(_animationSequenceFrames);
					break;
			}
		}

		/// <summary>
		/// Walls are drawn before poles. For each sequence frame, every widget is ticked once and
		/// rendered into a full-screen texture, so the frames can differ according to each widget's
		/// animation state.
		/// </summary>
		private Symbol[] RenderWidgetGroups(IEnumerable<Pole> poles, IEnumerable<Wall> walls)
		{
			Symbol[] textures = new Symbol[_animationSequenceFrames];

			Widget[] widgets = walls.Cast<Widget>().Concat(poles).ToArray();

			for (int frame = 0; frame < _animationSequenceFrames; frame++)
			{
				Symbol texture = new Symbol(AddAnimationElement,
				                            ResourceProvider.TextureFactory.RenderToTexture("Grouped Board Elements " + frame,
				                                                                            () =>
				                                                                            {
					                                                                            ResourceProvider.GraphicsManager.InitializeViewport((int)ScreenSize.Width, (int)ScreenSize.Height, OrthographicCoordinates);
					                                                                            ResourceProvider.GraphicsManager.ClearScreen();
					                                                                            foreach (Widget widget in widgets)
					                                                                            {
						                                                                            widget.Tick();
						                                                                            widget.Render();
					                                                                            }

					                                                                            ResourceProvider.GraphicsManager.Render(true);
				                                                                            },
				                                                                            () => { ResourceProvider.GraphicsManager.InitializeViewport((int)ScreenSize.Width, (int)ScreenSize.Height, OrthographicCoordinates); },
				                                                                            (int)ScreenSize.Width,
				                                                                            (int)ScreenSize.Height),
				                            Color.One,
				                            new Rectangle(Size.One * Math.Max(ScreenSizeInBoardUnits.Width, ScreenSizeInBoardUnits.Height), CenterOfScreenInBoardUnits),
				                            () => Direction.South, // Irrelevant. _rotateToFit is false.
				                            false);
				texture.Tick();
				textures[frame] = texture;
			}

			return textures;
		}

		protected virtual IEnumerable<Widget> LowerWidgetsToRender
		{
			get { yield break; }
		}

		protected virtual IEnumerable<Widget> UpperWidgetsToRender
		{
			get { yield break; }
		}

		protected AudioProvider AudioProvider { get; private set; }

		/// <summary>
		/// Maps a board position into the orientation of the device so that panning follows what
		/// the player sees. In Portrait both axes flip: on a board 8 wide, x = 2 gives xPercent
		/// 0.25 and an adjusted x of 6. The landscape-left and landscape-right cases swap the axes
		/// as well.
		/// </summary>
		private Point3D AdjustSamplePosition(Point3D position)
		{
			Point3D adjusted = position;
			float xPercent = position.X / BoardSize.Width;
			float yPercent = position.Y / BoardSize.Height;
			switch (ResourceProvider.CurrentOrientation)
			{
				case Device.Orientation.Portrait:
					adjusted = new Point3D(BoardSize.Width * (1 - xPercent), BoardSize.Height * (1 - yPercent), position.Z);
					break;
				case Device.Orientation.LandscapeLeft:
					adjusted = new Point3D(BoardSize.Width * yPercent, BoardSize.Height * (1 - xPercent), position.Z);
					break;
				case Device.Orientation.LandscapeRight:
					adjusted = new Point3D(BoardSize.Width * (1 - yPercent), BoardSize.Height * xPercent, position.Z);
					break;
				case Device.Orientation.Landscape:
					break;
			}

			return adjusted;
		}

		/// <summary>
		/// Creates the text on first use. It shows the animate rate and render rate, rounded to
		/// whole numbers, on two lines.
		/// </summary>
		public void SetFps(double animate, double render)
		{
			if (_fpsString == null)
				_fpsString = CreateFpsTextString();

			_fpsString.Text = string.Format("{0:0}{1}{2:0}", animate, Environment.NewLine, render);
		}
	}
}
