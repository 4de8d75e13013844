/*
 * Builds the start screen on a 20-column board whose row count follows the screen's aspect ratio,
 * handing the base class poles, outer and letter walls, two goals and six ships. The constructor
 * splits the area below the logo into a level carousel and six button slots: star counter, filter,
 * skin preview, speaker, help and website. Each frame, DoMain adds one logo diagonal every seventh
 * frame and advances any pending level unlock. Touches change settings, choose an action or pick a
 * level, and setting _endMain lets the screen finish; callers then read Action and Level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;

namespace Dalrovo.Zoing.Screens
{
	public class StartScreen : BoardScreen
	{
		public enum StartScreenAction
		{
			None,
			Play,
			Help
		}

		private readonly LevelFilterSelector _filter;
		private readonly StarCounter _starCounter;
		private readonly LevelSelector _levelSelector;
		/// <summary>
		/// _speaker and _speakerSound share one button square, drawn a quarter of its width to the
		/// left and right of its centre.
		/// </summary>
		private readonly Symbol _speaker, _speakerSound, _help, _website;
		private readonly SkinPreview _skinPreview;

		private readonly Collections.WidgetSet<Widget> _navigationElements;
		private readonly List<Symbol> _unlockStars;

		/// <summary>
		/// Locked level the player touched. While it is non-null, UnlockLevel runs every frame and
		/// new level choices are ignored.
		/// </summary>
		private Level _levelToUnlock;
		/// <summary>
		/// Diagonals that spell the logo, drained one at a time. The field is set to null once
		/// empty, which is what LetterEntranceComplete tests.
		/// </summary>
		private Queue<DiagonalInfo> _lettersForEntrance;
		private int _entranceFrameCount;
		/// <summary>
		/// Set once the screen should end. DoMain reports completion only when both this flag and
		/// base.DoMain are true.
		/// </summary>
		private bool _endMain;
		/// <summary>
		/// Frames left in the star-counter shake shown when the player lacks stars; zero means no
		/// shake is running.
		/// </summary>
		private int _shakeAmount;

		/// <summary>
		/// Entrances run, so ship directions and speeds come from the shared random source.
		/// </summary>
		public StartScreen(ResourceProvider resourceProvider, Level level, bool showFinger)
			: this(CalculateGridHeight(resourceProvider), resourceProvider, level, false, showFinger)
		{
		}

		/// <summary>
		/// Skips entrances and shows no finger; ships use a fixed seed, so their layout repeats
		/// each time.
		/// </summary>
		public StartScreen(ResourceProvider resourceProvider, Level level)
			: this(CalculateGridHeight(resourceProvider), resourceProvider, level, true, false)
		{
		}

		private StartScreen(int height, ResourceProvider resourceProvider, Level level, bool skipEntrances, bool showFinger)
			: base(BoardInfo.FromDetails(resourceProvider, 20, height, CalculateScreenToUse(resourceProvider),
				GetPolePositions(20, height), GetWalls(20, height), GetGoals(), GetShips(20, height, skipEntrances), new DiagonalInfo[0]), skipEntrances, showFinger)
		{
			resourceProvider.Logger.LogDebug("new " + typeof(StartScreen).Name);

			Action = StartScreenAction.None;

			// Content area starts 4.5 units down, below the logo rows, with a 0.75 margin on each
			// side.
			var screenToUse = new Rectangle(new Point(0.75f, 4.5f), new Size(BoardSize.Width - 1.5f, BoardSize.Height - 1.5f - 4));
			// First part (65) holds the level carousel, second part (35) the button row, with a
			// 0.05 gap between them.
			IList<Rectangle> iconsAndMenu = screenToUse.Split(false, 0.05f, 65, 35);
			// Added to the carousel's element bounds so they are registered in the same space as
			// the other animation elements.
			Point originOfBoard = ScreenToBoard(Point.Zero) * -1;

			var carrouselBounds = iconsAndMenu[0];

			// Passes the screen width of one board column so the selector can size itself to the
			// grid.
			_levelSelector = new LevelSelector(
				(element, bounds) => AddAnimationElement(element, bounds + originOfBoard),
				GetDownDirection, ResourceProvider, carrouselBounds,
				BoardToScreen(new Point(1, 0)).X - BoardToScreen(Point.Zero).X,
				() => ResourceProvider.GraphicsManager.InitializeViewport((int)ScreenSize.Width, (int)ScreenSize.Height, OrthographicCoordinates),
				level, ResourceProvider.Settings.LevelFilter);

			IList<Rectangle> buttons = iconsAndMenu[1].Split(true, 0.02f, 9, 11, 20, 20, 20, 20);

			_starCounter = new StarCounter(AddAnimationElement, GetDownDirection, ResourceProvider, buttons[0], ResourceProvider.LevelManager.CalculateAccruedStars());
			_starCounter.Alpha.BeginAnimation(0f, 1f, Constants.AnimationDuration);

			_filter = new LevelFilterSelector(AddAnimationElement, GetDownDirection, ResourceProvider, buttons[1], ResourceProvider.Settings.LevelFilter);
			_filter.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);

			var skins = ResourceProvider.Settings.Skins.ToList();
			// Preview shows the next skin, wrapping around. With three skins and the current one
			// at index 2, (2 + 1) % 3 = 0 picks the first; a skin missing from the list gives
			// IndexOf -1, which also picks index 0.
			string skin = skins[(skins.IndexOf(ResourceProvider.Settings.Skin) + 1) % skins.Count];
			_skinPreview = new SkinPreview(AddAnimationElement, texture => ResourceProvider.TextureFactory.GetGraphicElement(skin, texture), buttons[2].CenteredSquare, GetDownDirection);

			_skinPreview.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);

			IGraphicElement speaker = ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Speaker);
			_speaker = new OffsetSymbol(AddAnimationElement, speaker, Constants.ColorLightGrey, buttons[3].CenteredSquare, new Point(-buttons[3].CenteredSquare.Width / 4, 0), GetDownDirection);
			_speaker.Alpha.BeginAnimation(0f, 1f, Constants.AnimationDuration);

			IGraphicElement speakerSound = ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.SpeakerSound);
			_speakerSound = new OffsetSymbol(AddAnimationElement, speakerSound, Constants.ColorLightGrey, buttons[3].CenteredSquare, new Point(buttons[3].CenteredSquare.Width / 4, 0), GetDownDirection);
			// The sound-wave symbol gets no fade-in; its alpha comes from the mute setting
			// instead.
			SetSpeakerMuteValue();

			_help = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.QuestionMark), Constants.ColorLightGrey, buttons[4].CenteredSquare, GetDownDirection);
			_help.Alpha.BeginAnimation(0f, 1f, Constants.AnimationDuration);

			_website = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Website), Constants.ColorLightGrey, buttons[5].CenteredSquare, GetDownDirection);
			_website.Alpha.BeginAnimation(0f, 1f, Constants.AnimationDuration);

			_navigationElements = new Collections.WidgetSet<Widget>();
			_unlockStars = new List<Symbol>();

			_lettersForEntrance = GetLettersForEntrance();

			ResourceProvider.AdManager.ShowAd(AdUnit.StartScreen);

			resourceProvider.Logger.LogDebug("finish new " + typeof(StartScreen).Name);
		}

		/// <summary>
		/// Returns a rectangle in screen fractions. With ads, it is shifted by the ad's share of
		/// the height: a 100-pixel ad on an 800-pixel screen gives y 0.125 and height 0.875.
		/// </summary>
		private static Rectangle CalculateScreenToUse(ResourceProvider provider)
		{
			if (provider.AdManager.CanShowAds)
			{
				Size adSize = provider.AdManager.AdSize;
				float height = provider.ScreenSize.Height - adSize.Height;
				float yOffset = adSize.Height / provider.ScreenSize.Height;
				return new Rectangle(0, yOffset, 1, height / provider.ScreenSize.Height);
			}
			return new Rectangle(0, 0, 1, 1);
		}

		private static int CalculateGridHeight(ResourceProvider resourceProvider)
		{
			// Rows scale with aspect ratio and are truncated; a 1280-by-720 portrait screen gives
			// 1280 / 720 * 20 = 35.5, so 35 rows.
			return (int)((resourceProvider.ScreenSize.Height / resourceProvider.ScreenSize.Width) * 20);
		}

		private static IEnumerable<Point> GetPolePositions(int width, int height)
		{
			// Poles fill rows 0 to 4, where the logo sits, and line the border; the interior below
			// them has none.
			var polePositions = Enumerable.Range(0, width + 1).SelectMany(x => Enumerable.Range(0, height + 1).Select(y => new {x, y})).Where(x => x.y <= 4 || x.x == 0 || x.x == width || x.y == height);
			return polePositions.Select(x => new Point(x.x, x.y));
		}

		/// <summary>
		/// Letters start at (1,1), and each next letter moves right by its width plus one gap
		/// column. GetWalls uses the same spacing, so diagonals line up with the letter walls.
		/// </summary>
		private Queue<DiagonalInfo> GetLettersForEntrance()
		{
			var diagonals = new Queue<DiagonalInfo>();

			var originOfDiagonals = new Point(1, 1);
			foreach (var letter in "ZOING".Cast<char>().Select(ZoingLogo.GetLetterData))
			{
				foreach (DiagonalInfo data in letter.Diagonals)
				{
					diagonals.Enqueue(new DiagonalInfo(data.Position + originOfDiagonals, data.IsSoutheast));
				}
				originOfDiagonals += new Point(letter.Width + 1, 0);
			}

			return diagonals;
		}

		/// <summary>
		/// A North wall at y = height closes the bottom edge, and a West wall at x = width closes
		/// the right edge.
		/// </summary>
		private static IEnumerable<WallInfo> GetWalls(int width, int height)
		{
			// Outside walls
			for (int x = 0; x < width; x++)
			{
				yield return new WallInfo(new Point(x, 0), WallInfo.WallMask.North);
				yield return new WallInfo(new Point(x, height), WallInfo.WallMask.North);
			}
			for (int y = 0; y < height; y++)
			{
				yield return new WallInfo(new Point(0, y), WallInfo.WallMask.West);
				yield return new WallInfo(new Point(width, y), WallInfo.WallMask.West);
			}

			// ZOING letters
			int xOffset = 1;
			foreach (var letter in "ZOING".Select(ZoingLogo.GetLetterData))
			{
				foreach (WallInfo data in letter.Walls)
				{
					yield return new WallInfo(new Point(xOffset, 1) + data.Position, data.Mask);
				}
				xOffset += letter.Width + 1;
			}
		}

		private static IEnumerable<GoalInfo> GetGoals()
		{
			yield return new GoalInfo(new Point(6, 2), GoalState.Pending);
			yield return new GoalInfo(new Point(17, 2), GoalState.Pending);
		}

		private static IEnumerable<ShipInfo> GetShips(int width, int height, bool dontRandomize)
		{
			Random random = dontRandomize ? new Random(123) : Constants.Random;

			// Ships sit at the four corners and at mid-height on both sides, with speeds from 0.1
			// to 0.2. height / 2 is integer division, so 35 rows put the middle ships at y 17.5.
			yield return new ShipInfo(ShipType.Ice, Direction.East, 0.5, 0.5, 0.1 + (random.NextDouble() * 0.1));
			yield return new ShipInfo(ShipType.Hero, random.Next(2) == 0 ? Direction.East : Direction.West, 0.5, height / 2 + 0.5, 0.1 + (random.NextDouble() * 0.1));
			yield return new ShipInfo(ShipType.Fire, Direction.East, 0.5, height - 0.5, 0.1 + (random.NextDouble() * 0.1));
			yield return new ShipInfo(ShipType.Fire, Direction.East, width - 0.5, 0.5, 0.1 + (random.NextDouble() * 0.1));
			yield return new ShipInfo(ShipType.Hero, random.Next(2) == 0 ? Direction.East : Direction.West, width - 0.5, height / 2 + 0.5, 0.1 + (random.NextDouble() * 0.1));
			yield return new ShipInfo(ShipType.Ice, Direction.East, width - 0.5, height - 0.5, 0.1 + (random.NextDouble() * 0.1));
		}

		/// <summary>
		/// Navigation widgets are added only once the base entrance finishes. This also makes the
		/// level selector render, because UpperWidgetsToRender checks the set's count.
		/// </summary>
		protected override bool DoEntranceFinish()
		{
			if (base.DoEntranceFinish())
			{
				_navigationElements.Add(_starCounter);
				_navigationElements.Add(_filter);
				_navigationElements.Add(_skinPreview);
				_navigationElements.Add(_speaker);
				_navigationElements.Add(_speakerSound);
				_navigationElements.Add(_help);
				_navigationElements.Add(_website);
				return true;
			}
			return false;
		}

		protected override bool DoMain()
		{
			if (_levelToUnlock != null)
			{
				UnlockLevel();
			}

			// With the counter starting at 0, diagonals are added on frames 0, 7, 14 and so on.
			// Once the queue is null, the check skips Dequeue.
			if (!LetterEntranceComplete && (_entranceFrameCount % 7 == 0))
			{
				AddDiagonal(_lettersForEntrance.Dequeue());
				if (_lettersForEntrance.Count == 0)
				{
					_lettersForEntrance = null;
				}
			}

			_entranceFrameCount++;

			// base.DoMain is evaluated first, so it runs every frame even before _endMain is set.
			return base.DoMain() && _endMain;
		}

		protected bool LetterEntranceComplete
		{
			get { return _lettersForEntrance == null; }
		}

		protected override IEnumerable<Widget> UpperWidgetsToRender
		{
			get
			{
				// Keeps the carousel hidden until the entrance has finished and the navigation set
				// is filled.
				if (_navigationElements.Count > 0)
				{
					yield return _levelSelector;
				}

				foreach (Widget widget in _navigationElements)
				{
					yield return widget;
				}

				foreach (Symbol star in _unlockStars)
				{
					yield return star;
				}
			}
		}

		protected override void HandleBoardTouch(Point start, Point finish, bool finished)
		{
			base.HandleBoardTouch(start, finish, finished);

			if (finished)
			{
				// A widget counts as touched only if both the start and the end points fall inside
				// it; the first match in render order wins.
				ControllableWidget touched = UpperWidgetsToRender.OfType<ControllableWidget>().Where(widget => start.IsWithinBounds(widget.Bounds.Value) && finish.IsWithinBounds(widget.Bounds.Value)).FirstOrDefault();

				if (touched == _filter)
				{
					if (finished && IsTap(start, finish))
					{
						_filter.HandleTouch(start);
						_levelSelector.SetFilter(_filter.Filter);
						ResourceProvider.Settings.LevelFilter = _filter.Filter;
					}
				}
				else if (touched == _skinPreview)
				{
					var skins = ResourceProvider.Settings.Skins.ToList();
					string skin = skins[(skins.IndexOf(ResourceProvider.Settings.Skin) + 1) % skins.Count];
					ResourceProvider.Logger.LogSkin(skin);
					ResourceProvider.Settings.Skin = skin;
					// Changing skin ends the screen with Action left at None.
					Action = StartScreenAction.None;
					_endMain = true;
				}
				else if ((touched == _speaker) || (touched == _speakerSound))
				{
					ResourceProvider.Settings.Mute = !ResourceProvider.Settings.Mute;
					SetSpeakerMuteValue();
				}
				else if (touched == _help)
				{
					Action = StartScreenAction.Help;
					_endMain = true;
				}
				else if (touched == _website)
				{
					ResourceProvider.Logger.LogOpenWebsite();
					ResourceProvider.OpenUrl("http://www.game-studio.example/zoing");
				}
			}

			// Level picking needs no pending unlock and no chosen action, and the touch must begin
			// inside the carousel. Unfinished touches are passed on as well, so the selector sees
			// drags in progress.
			if ((_levelToUnlock == null) && (Action == StartScreenAction.None) && (start.IsWithinBounds(_levelSelector.Bounds.Value)))
			{
				Level level = _levelSelector.GetLevelTouched(start, finish, finished);
				if (level != null)
				{
					HandleGameStart(level);
				}
			}
		}

		private void HandleGameStart(Level level)
		{
			if (level.Status == Status.Locked)
			{
				_levelToUnlock = level;
			}
			else
			{
				StartGame(level);
			}
		}

		private void StartGame(Level level)
		{
			Level = level;
			Action = StartScreenAction.Play;
			CompletionAction = GameCompletionAction.Play;
			_endMain = true;
		}

		/// <summary>
		/// Runs once per frame while a locked level is pending. With enough stars, the first call
		/// starts the selector's unlock over 30 * (1 + 0.2 * required) frames (5 stars give 60). A
		/// new star is sent whenever the previous one has passed 20% of its flight, taking one from
		/// the counter each time. After the last star, it waits for the selector, then unlocks the
		/// level and starts it. Without enough stars, it shakes the counter for 30 frames and then
		/// clears the pending level.
		/// </summary>
		private bool UnlockLevel()
		{
			bool hasEnoughStars = (ResourceProvider.LevelManager.CalculateAccruedStars() >= _levelToUnlock.RequiredStars);

			if (hasEnoughStars)
			{
				if ((_unlockStars.Count == 0) || ((_unlockStars.Count < _levelToUnlock.RequiredStars) && (_unlockStars.Last().Bounds.PercentAnimated > 0.2)))
				{
					if (_unlockStars.Count == 0)
					{
						_levelSelector.BeginUnlockLevel(_levelToUnlock, (int)(30 * (1 + (_levelToUnlock.RequiredStars * 0.2))));
					}

					_starCounter.Count--;
					_unlockStars.Add(GetUnlockStar(_levelToUnlock));
				}
				else if (_levelSelector.UnlockLevelCompleted(_levelToUnlock))
				{
					ResourceProvider.LevelManager.Unlock(_levelToUnlock);
					StartGame(_levelToUnlock);
					return true;
				}
			}
			else if (_shakeAmount == 0)
			{
				_shakeAmount = 30;
			}
			else if (_shakeAmount > 0)
			{
				_shakeAmount--;
				Rectangle starCounterBounds = _starCounter.Bounds.Value;
				// Sine of the remaining fraction gives 2.5 oscillations over 30 frames, with an
				// amplitude of a sixth of the counter's width, damping to 0 offset at the end.
				float xOffset = (float)Math.Sin(((double)_shakeAmount / 30) * 2.5 * 2 * Math.PI) * (starCounterBounds.Width / 6);
				_starCounter.Bounds.SetValue(new Rectangle(new Point(_filter.Bounds.Value.Left + xOffset, starCounterBounds.Top), starCounterBounds.Size));
				if (_shakeAmount == 0)
				{
					_levelToUnlock = null;
				}
			}

			return false;
		}

		/// <summary>
		/// The star flies from the counter's star to the level's button in 30 frames and fades over
		/// 45. If the selector reports Point.Zero, it aims at the carousel centre instead.
		/// </summary>
		private Symbol GetUnlockStar(Level level)
		{
			Rectangle startingBounds = _starCounter.StarBounds;
			Point buttonPosition = _levelSelector.GetLevelPosition(level);
			if (buttonPosition == Point.Zero)
			{
				buttonPosition = _levelSelector.Bounds.Value.Center;
			}
			var result = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.StarOn), Color.One, startingBounds, GetDownDirection, false);
			result.Bounds.BeginAnimation(new Rectangle(startingBounds.Size, buttonPosition), 30);

			result.Alpha.BeginAnimation(0f, 45);
			return result;
		}

		public override bool CanPause
		{
			get { return false; }
		}

		public StartScreenAction Action{ get; private set; }

		public Level Level { get; private set; }

		private void SetSpeakerMuteValue()
		{
			// Muting dims the sound-wave symbol to half alpha rather than hiding it.
			_speakerSound.Alpha.Value = ResourceProvider.Settings.Mute ? 0.5f : 1f;
		}
	}
}
