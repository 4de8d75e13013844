/*
 * Runs one level of the game screen on top of the base board: an opening countdown, a per-frame
 * counter that doubles as the score, a pause overlay, turning player drags into diagonals, and a
 * postgame summary with a shareable screenshot. The two constructors feed Initialize, which lays
 * out a top strip holding the level number, the time left, the stars and the pause button. Each
 * frame, DoMain either advances the countdown, services the pause overlay, or runs the base loop
 * and counts a frame. HandleBoardTouch sends input to diagonal drawing, the pause controls or the
 * summary, depending on screen state, pause state and countdown state. DoPostgame first hides the
 * pause button and takes a screenshot, then stores a new best score and builds the summary.
 */
namespace Dalrovo.Zoing.GameUI
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using MediaFramework;
    using MediaFramework.Graphics;
    using Dalrovo.Zoing.UI;
    using Screens;
    using Collections;
    using GameUI;
    using Levels;
    using MediaTools;
    using PlayActions;

    public class Board : BoardScreen
    {
        private TextString _scoreString;
        private TextString _levelNumberString;
        private ScoreSummary _scoreSummary;
        private bool _showScore;
        private TextString _countdownText;
        private Stars _stars;
        /// <summary>
        /// Sets the next warning threshold at 1 - 1/_scoreWarningFraction of the required frames;
        /// it doubles after each warning, so warnings fall at 50%, 75%, 87.5% and so on.
        /// </summary>
        private int _scoreWarningFraction = 2;

        private bool _paused;
        private Symbol _abort;
        private Symbol _continue;
        private Symbol _pause;
        /// <summary>
        /// The square at the right end of the score strip, where the pause button rests and where
        /// the continue symbol shrinks back to on resume.
        /// </summary>
        private Rectangle _pauseStartBounds;
        private Rectangle _pauseFinishBounds;
        private Symbol _replay;
        private Symbol _shade;
        private WidgetSet<Symbol> _pauseSymbols;

        /// <summary>
        /// Each diagonal creation or removal, stamped with the frame it happened on; the list is
        /// logged when the level is completed.
        /// </summary>
        private List<PlayAction> _playActions; 

        /// <summary>
        /// Screenshot taken after rendering once the pause button is hidden; its being non-null
        /// moves DoPostgame into its second phase.
        /// </summary>
        private Task<Image> _screenshotProvider;
        /// <summary>
        /// Screenshot with the share banner attached, built in the background and awaited only when
        /// the player shares.
        /// </summary>
        private Task<Image> _joinedScreenshot;

        public Board(ResourceProvider resourceProvider, Level level, float percentForScore, int levelCount, bool skipEntrances, bool showFinger)
            : base(
            BoardInfo.FromLevel(resourceProvider, level, new Rectangle(0, percentForScore, 1, 1 - percentForScore)),
            skipEntrances, showFinger)
        {
            resourceProvider.Logger.LogDebug("new " + typeof (Board).Name, true);
            // Only a fresh start with entrance animations runs the 3-2-1 countdown; with skipped
            // entrances play begins at once.
            CountdownInProgress = !skipEntrances;
            Initialize(level, 0, percentForScore, levelCount, skipEntrances);
            resourceProvider.Logger.LogDebug("done " + typeof(Board).Name, true);
        }

        public Board(ResourceProvider resourceProvider, Level level, SavedGame savedGame, float percentForScore, int levelCount, bool pause)
            : base(
                BoardInfo.FromSavedGame(resourceProvider, savedGame, new Rectangle(0, percentForScore, 1, 1 - percentForScore)), true, false)
        {
            resourceProvider.Logger.LogDebug("new " + typeof(Board).Name, true);
            // The saved score is the frame count, so the clock resumes where it stopped.
            Initialize(level, savedGame.Score, percentForScore, levelCount, true);

            // A restored game whose goals are all achieved is not paused. Pause returns without
            // effect unless the screen is in Main or EntranceFinish.
            if (!AchievedAllGoals && pause)
                Pause();

            resourceProvider.Logger.LogDebug("done " + typeof(Board).Name, true);
        }

        private void Initialize(Level level, int score, float percentForScore, int levelCount, bool skipEntrances)
        {
            Level = level;
            FramesElapsed = score;
            // Takes the top share of the screen, percentForScore of its height, as the score
            // strip.
            Rectangle scorePanelBounds = new Rectangle(ScreenSizeInBoardUnits, CenterOfScreenInBoardUnits).Split(true, 0, percentForScore, 1 - percentForScore)[0];
            var boardUnits = scorePanelBounds.Height;
            var textWidth = scorePanelBounds.Width - (boardUnits * 4);
            // Splits the strip across its width: 40% and 60% of the text width for level number
            // and time, three strip-heights for the stars and one square for pause. With width 10
            // and height 1, textWidth is 6, giving 2.4, 3.6, 3 and 1.
            var panelBounds = scorePanelBounds.Split(false, 0, textWidth * 0.4f, textWidth * 0.6f, (boardUnits * 3), boardUnits);
            _stars = new Stars(AddAnimationElement, panelBounds[2], GetDownDirection, ResourceProvider.TextureFactory.GetGraphicElement);
            if (!skipEntrances)
            {
                _stars.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
            }
            _scoreString = new TextString(AddAnimationElement, ResourceProvider.TextureFactory.GetCharacter, panelBounds[1], Constants.ColorText, GetDownDirection, TextString.RotationMethod.IndividualLetters);
            if (!skipEntrances)
            {
                _scoreString.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
            }
            // With no strip, the time text is never updated and the strip widgets are not
            // rendered.
            _showScore = percentForScore != 0;

            _levelNumberString = new TextString(AddAnimationElement, ResourceProvider.TextureFactory.GetCharacter, panelBounds[0], Constants.ColorTextLevelNumber, GetDownDirection, TextString.RotationMethod.IndividualLetters);
            if (!skipEntrances)
            {
                _levelNumberString.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
            }
            _levelNumberString.Text = string.Format("{0}/{1}", level.Number, levelCount);

            _pauseSymbols = new WidgetSet<Symbol>();
            _pauseStartBounds = panelBounds[3];
            // When entrances play, the pause button starts invisible and DoCountdown fades it in
            // when the countdown ends.
            _pause = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Pause), Color.One, _pauseStartBounds, GetDownDirection, false);
            if (!skipEntrances)
            {
                _pause.Alpha.SetValue(0);
            }
            _pauseSymbols.Add(_pause);
            // A black square 1.1 times the screen size, so it covers the whole screen; it stays
            // transparent until pause or the postgame dims the board with it.
            _shade = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.SolidSquare), new Color(0, 0, 0, 1), new Rectangle(1.1f * ScreenSizeInBoardUnits, CenterOfScreenInBoardUnits), () => Direction.Down, false);
            _shade.Alpha.SetValue(0);

            UpdateScoreString();
            _playActions = new List<PlayAction>();
        }

        public Level Level { get; private set; }

        public SavedGame SavedGameDetails
        {
            get
            {
                // Snapshot of the running level; the elapsed frames go in as the saved score,
                // matching how the second constructor restores it.
                return new SavedGame(
                    Level.Number,
                    FramesElapsed,
                    Diagonals.Select(diagonal => diagonal.DiagonalInfo),
                    Goals.Select(goal => goal.GoalInfo),
                    Ships.Select(ship => ship.ShipInfo));
            }
        }

        public int FramesElapsed { get; private set; }

        public override void Animate()
        {
            // The shade and pause symbols keep animating while paused; only the base animation
            // step is skipped.
            _shade.Tick();
            foreach (var symbol in _pauseSymbols)
                symbol.Tick();
            if (_paused)
            {
                // Advances the shared frame counter so the pause animations still progress while
                // the base step is not called.
                ControllableWidget.IncrementFrame();
                UpdatePauseState();
            }
            else
                base.Animate();
        }

        protected override bool DoEntranceShips()
        {
            if (base.DoEntranceShips())
            {
                // Adds the level's ships only when the board has none yet, so existing ships are
                // not added twice.
                if (Ships.FirstOrDefault() == null)
                    foreach (var ship in Level.Ships)
                        AddShip(ship);
                return true;
            }
            return false;
        }

        #region Main Loop

        protected bool CountdownInProgress { get; private set; }

        private bool DoCountdown()
        {
            // Each number fades in, and once fully visible it fades out over 30 frames.
            if (_countdownText != null && _countdownText.Alpha.Value == 1)
            {
                _countdownText.Alpha.BeginAnimation(1, 0, 30);
            }
            else if (_countdownText == null || (_countdownText.Alpha.Value == 0 && _countdownText.Alpha.PercentAnimated == 1))
            {
                // Starts at 3 and reads the shown digit back to count down: 3, 2, 1, then 0 ends
                // the countdown.
                var countdownValue = (_countdownText == null ? 3 : (int.Parse(_countdownText.Text, CultureInfo.InvariantCulture) - 1));
                if (countdownValue == 0)
                {
                    CountdownInProgress = false;
                    _countdownText = null;
                    // The pause button appears only now, and HandleBoardTouch ignores pause
                    // touches until _countdownText is null.
                    _pause.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
                    return true;
                }
                _countdownText = new TextString(AddAnimationElement, ResourceProvider.TextureFactory.GetCharacter, new Rectangle(ScreenSizeInBoardUnits * 0.3f, CenterOfScreenInBoardUnits), Constants.ColorText, GetDownDirection, TextString.RotationMethod.AllText);
                _countdownText.Text = countdownValue.ToString(CultureInfo.InvariantCulture);
                _countdownText.Alpha.BeginAnimation(0, 1, 30);
                // The number grows from 0.3 to 1.25 screen sizes over 60 frames while it fades in
                // and out.
                _countdownText.Bounds.BeginAnimation(new Rectangle(ScreenSizeInBoardUnits * 1.25f, _countdownText.Bounds.Value.Center), 60);
            }
            return false;
        }

        protected override bool DoMain()
        {
            if (_paused)
            {
                UpdatePauseState();
                // While paused, the loop ends only once quit or replay has set a completion
                // action.
                return base.DoMain() && CompletionAction != GameCompletionAction.None;
            }

            // During the countdown the base loop is not run and no frames are counted, so the
            // clock starts only when play does.
            if (CountdownInProgress && !AchievedAllGoals)
            {
                DoCountdown();
                return false;
            }

            var isMainLoopOver = base.DoMain();

            if (!AchievedAllGoals)
            {
                // Frames stop counting once every goal is achieved, which fixes the final score.
                FramesElapsed++;
                UpdateScoreString();
            }

            // Ends the main loop when the base loop is done and either an action was chosen or the
            // level is complete.
            return isMainLoopOver && (CompletionAction != GameCompletionAction.None || AchievedAllGoals);
        }

        private void UpdateScoreString()
        {
            if (_showScore)
            {
                // Time left counts down to zero and never goes negative. At 60 frames per second,
                // 2400 frames left shows as "40.0" and 4200 frames as "1:10.0".
                var framesLeft = FramesElapsed > Level.RequiredScore ? 0 : Level.RequiredScore - FramesElapsed;
                TimeSpan scoreTimeSpan = TimeSpan.FromSeconds(framesLeft / 60.0);
                _scoreString.Text = scoreTimeSpan.TotalMinutes < 1
                    ? string.Format("{0:0}.{1:0}", scoreTimeSpan.Seconds, scoreTimeSpan.Milliseconds / 100)
                    : string.Format("{0:0}:{1:00}.{2:0}", Math.Floor(scoreTimeSpan.TotalMinutes), scoreTimeSpan.Seconds, scoreTimeSpan.Milliseconds / 100);

                // Fraction of the required frames used, capped at 1. It drives a color ramp from
                // the green tint, through yellow, to red.
                var current = Math.Min(1, (float) FramesElapsed/Level.RequiredScore);
                if (current < 0.5)
                {
                    _scoreString.BaseColor = Constants.ColorText*
                                             new Color(Constants.ColorScoreSaturation, 1, Constants.ColorScoreSaturation, 1);
                }
                else if (current < 0.75)
                {
                    // Between 50% and 75% the red channel rises from the saturation value to 1,
                    // making the text yellow.
                    float red = CalculateScoreColor(current - 0.5f, 0.25f);
                    _scoreString.BaseColor = Constants.ColorText*
                                             new Color(red, 1, Constants.ColorScoreSaturation, 1);
                }
                else if (current <= 1)
                {
                    // Between 75% and 100% green falls from 1 back to the saturation value: 1 at
                    // 0.75 and the saturation value at 1.
                    float green = CalculateScoreColor(0.25f - (current - 0.75f), 0.25f);
                    _scoreString.BaseColor = Constants.ColorText*
                                             new Color(1, green, Constants.ColorScoreSaturation, 1);
                }
                else
                {
                    _scoreString.BaseColor = Constants.ColorText;
                }

                // Warnings are suppressed in the last five frames before the required score.
                bool isCloseToCompletion = FramesElapsed < Level.RequiredScore && Level.RequiredScore - FramesElapsed < 6;
                // Also plays the run-out sound on the first frame past the required score.
                if (((current < 1) && (current > 1 - (1.0/_scoreWarningFraction)) && !isCloseToCompletion) || FramesElapsed == (Level.RequiredScore+1))
                {
                    _scoreWarningFraction *= 2;
                    AudioProvider.Play(FramesElapsed == (Level.RequiredScore+1) ? DefinedSample.ScoreRunOut : DefinedSample.ScoreWarning, ScreenToBoard(ScreenSize.ToPoint()*0.5f));
                }

                var oldStatus = (int) _stars.Status;
                // The star rating comes from the level for the current frame count; a lower value
                // means a star was lost, which plays a sound.
                _stars.Status = Level.GetStatus(FramesElapsed);
                if (oldStatus > (int) _stars.Status)
                {
                    AudioProvider.Play(DefinedSample.StarExtinguished, ScreenToBoard(ScreenSize.ToPoint()*0.5f));
                }
            }
        }

        private static float CalculateScoreColor(float current, float max)
        {
            // Maps current from 0..max linearly onto saturation..1; with current equal to max the
            // channel is full.
            return Constants.ColorScoreSaturation + (((current/max)*(1.0f - Constants.ColorScoreSaturation)));
        }

        public void Pause()
        {
            // Pausing is allowed only during Main or EntranceFinish, and a second call while
            // paused does nothing.
            if (State != ScreenState.Main && State != ScreenState.EntranceFinish)
                return;

            if (_paused)
                return;

            _paused = true;

            // Clears any half-drawn diagonal so its markers do not stay on screen during the
            // pause.
            RemoveDiagonalMarkers();
            if(_continue == null)
                CreatePauseSymbols();
            // One symbol means only the pause button is in the set, so the continue, replay and
            // quit symbols are added and animated in.
            if (_pauseSymbols.Count == 1)
                InitializePauseSymbols();
        }

        private void UpdatePauseState()
        {
            // If the overlay has not been expanded yet, builds it and jumps the continue
            // animations to their end so it appears without a transition.
            if (_pauseSymbols.Count == 1)
            {
                if (_continue == null)
                    CreatePauseSymbols();
                InitializePauseSymbols();
                _pause.Bounds.SetValue(_continue.Bounds.Value);
                _pause.Alpha.SetValue(0);
                _continue.Bounds.SetPercent(1, 1);
                _continue.Alpha.SetPercent(1, 1);
            }
            else if (_continue.Alpha.TargetValue == 0 && _continue.Alpha.Value == 0 && CompletionAction != GameCompletionAction.Quit)
            {
                _pauseSymbols.Clear();
                _pauseSymbols.Add(_pause);
                _paused = false;
            }
        }

        protected override bool DoPostgame()
        {
            // First phase: the pause button is hidden at once and, on the next call, the
            // screenshot is queued after rendering so it is left out of the image.
            if (_screenshotProvider == null)
            {
                if (_pause.Alpha.TargetValue != 0)
                    _pause.Alpha.SetValue(0);
                else
                    EnqueuePostRenderAction(() => _screenshotProvider = ResourceProvider.GraphicsManager.GetScreenshotImage());
            }
            else if (_scoreSummary == null && CompletionAction == GameCompletionAction.None)
            {
                _joinedScreenshot = Task.Run(() => AddBanner(_screenshotProvider.Result, GetDownDirection()));
                var movesString = string.Join("|", _playActions.Select(c => c.ToString()));
                ResourceProvider.Logger.LogDebug(string.Format("Completed level: {0}", movesString));
                string dummy1, dummy2;
                ScoreSummary.GetScoreString(FramesElapsed, out dummy1, 999, out dummy2);
                _shade.Alpha.BeginAnimation(0, Constants.ColorAreaDim.Alpha, 30);
                // The stored best is the lower of the target and the previous best. With target
                // 3000 and best 2500, 2400 frames is stored and 2600 is not.
                var requiredScore = Math.Min(Level.RequiredScore, Level.Score);
                if (FramesElapsed <= requiredScore)
                    Level.Score = FramesElapsed;
                var center = CenterOfScreenInBoardUnits;
                var size = ScreenSizeInBoardUnits;
                if (ResourceProvider.AdManager.CanShowAds)
                {
                    // Converts the ad's screen size into board units so the summary can be moved
                    // below it.
                    var adSize = ((ScreenToBoard(ResourceProvider.AdManager.AdSize.ToPoint()) - ScreenToBoard(Point.Zero)).ToSize());
                    // Shifting the center down by half the ad height and shrinking the height by
                    // the full ad height fills the space under the ad.
                    center += new Point(0, adSize.Height / 2);
                    size = new Size(size.Width, size.Height - adSize.Height);
                    ResourceProvider.AdManager.ShowAd(AdUnit.ScoreSummary);
                }

                var nextLevel = ResourceProvider.LevelManager.GetNextLevel(Level);
                // Shows the next level as locked only if it is locked and needs more stars than
                // the player has gathered.
                var isLocked = ((nextLevel.Status == Status.Locked) &&
                               (nextLevel.RequiredStars > ResourceProvider.LevelManager.CalculateAccruedStars()));
                _scoreSummary = new ScoreSummary(
                    AddAnimationElement, 
                    GetDownDirection, 
                    ResourceProvider.TextureFactory,
                    new Rectangle(size, center), 
                    _scoreString,
                    FramesElapsed, 
                    requiredScore, 
                    _stars, 
                    isLocked,
                    _screenshotProvider,
                    ShareLevelCompletion);
                _scoreSummary.Alpha.BeginAnimation(0, 1, 30);
                // The summary takes over the time text, and clearing the field removes the strip
                // from LowerWidgetsToRender.
                _scoreString = null;
            }
            // The postgame ends only after the player picks an action on the summary.
            return base.DoPostgame() && CompletionAction != GameCompletionAction.None;
        }

        private void ShareLevelCompletion()
        {
            string scoreString, bestScoreString;
            ScoreSummary.GetScoreString(FramesElapsed, out scoreString, 999, out bestScoreString);
            // Shows filled stars for the rating and hollow ones for the rest, always three in all.
            string filled = new string('★', (int)_stars.Status);
            string unfilled = new string('☆', 3 - (int)_stars.Status);
            // Reading Result waits until the background banner join is done.
            ResourceProvider.ShareAchievement(new ShareInfo(Level, _joinedScreenshot.Result,
                string.Format("I just completed level {0} of Zoing in {1} for {2}{3}!", Level.Number, scoreString, filled, unfilled),
                "http://www.zoing-game.example/zoing/download"));
        }

        private Image AddBanner(Image image, Direction down)
        {
            var banner = ResourceProvider.GraphicsManager.GetImage("ShareHeader.image");
            // Scales the banner to the image side that runs across the player's view: the width
            // for up or down, otherwise the height.
            banner = (down == Direction.Up || down == Direction.Down)
                ? banner.ScaleToWidth(image.Width)
                : banner.ScaleToWidth(image.Height);
            // The banner is turned to the screen orientation and attached opposite down, at the
            // top as the player sees it. The result is then turned by the rest of a full turn; for
            // Left, 90 then 270.
            switch (down)
            {
                case Direction.Left:
                    return image.Join(banner.Rotate(Rotation.Rotation90), down.Opposite()).Rotate(Rotation.Rotation270);
                case Direction.Up:
                    return image.Join(banner.Rotate(Rotation.Rotation180), down.Opposite()).Rotate(Rotation.Rotation180);
                case Direction.Right:
                    return image.Join(banner.Rotate(Rotation.Rotation270), down.Opposite()).Rotate(Rotation.Rotation90);
                default:
                    return image.Join(banner, down.Opposite());
            }
        }

        #endregion

        public bool AchievedAllGoals
        {
            // True only when every goal is achieved; a level with no goals counts as achieved.
            get { return Goals.All(goal => goal.State == GoalState.Achieved); }
        }

        protected override IEnumerable<Widget> LowerWidgetsToRender
        {
            get
            {
                // Hidden when there is no score strip or once the summary has taken the time text.
                if (_showScore && _scoreString != null)
                {
                    yield return _stars;
                    yield return _scoreString;
                    yield return _levelNumberString;
                }
            }
        }

        protected override IEnumerable<Widget> UpperWidgetsToRender
        {
            get
            {
                // Before the postgame the shade sits under the pause symbols; afterwards it is
                // drawn above them and under the summary. The countdown is always drawn last.
                if (_scoreSummary == null)
                    yield return _shade;
                foreach (var widget in _pauseSymbols)
                    yield return widget;
                if (_scoreSummary != null)
                {
                    yield return _shade;
                    yield return _scoreSummary;
                }
                if (_countdownText != null)
                    yield return _countdownText;
            }
        }

        #region Overrides of BoardScreen

        protected override void HandleBoardTouch(Point start, Point finish, bool finished)
        {
            if (finished)
            {
                // A finished touch always clears the drag markers, whatever the touch ends up
                // doing.
                RemoveDiagonalMarkers();
            }

            base.HandleBoardTouch(start, finish, finished);

            // Diagonals can be drawn once the countdown is over. A restored game has no countdown,
            // so it takes input at once.
            if (State == ScreenState.Main && !_paused && !CountdownInProgress)
            {
                HandleDiagonalTouch(start, finish, finished);
            }
            else if (State == ScreenState.Postgame && finished && _scoreSummary != null)
            {
                switch (_scoreSummary.DetermineContinueAction(start, finish))
                {
                    // Touches outside the summary's buttons set nothing and leave the ad showing.
                    case GameCompletionAction.None:
                        CompletionAction = GameCompletionAction.None;
                        return;
                    case GameCompletionAction.Replay:
                        CompletionAction = GameCompletionAction.Replay;
                        break;
                    case GameCompletionAction.Quit:
                        CompletionAction = GameCompletionAction.Quit;
                        break;
                    case GameCompletionAction.NextLevel:
                        CompletionAction = GameCompletionAction.NextLevel;
                        break;
                }
                ResourceProvider.AdManager.HideAd();
            }

            // Pause controls react only once the countdown text is gone, so touches during the
            // countdown are ignored.
            if (finished && CanPause && (!CountdownInProgress && _countdownText == null))
            {
                if (State == ScreenState.Main || State == ScreenState.EntranceFinish)
                {
                    HandlePauseTouch(start, finish);
                }
            }
        }

        private void HandlePauseTouch(Point start, Point finish)
        {
            // Ignores touches while both the pause and continue symbols are partly faded, such as
            // mid-transition.
            if (_pause.Alpha.Value != 1 && (_continue != null && _continue.Alpha.Value != 1))
                return;

            if (_paused)
            {
                if (_abort.TouchIsWithinBounds(start, finish))
                {
                    _paused = false;
                    CompletionAction = GameCompletionAction.Quit;
                    ResourceProvider.AdManager.HideAd();
                }
                // Continue animates everything back to the corner; _paused stays true until
                // UpdatePauseState sees continue fully faded.
                if (_continue.TouchIsWithinBounds(start, finish))
                {
                    _pause.Bounds.BeginAnimation(_pauseStartBounds, 30);
                    _pause.Alpha.BeginAnimation(1, 30);
                    _continue.Bounds.BeginAnimation(_pauseStartBounds, 30);
                    _continue.Alpha.BeginAnimation(0, 30);
                    _shade.Alpha.BeginAnimation(0, 30);
                    _abort.Alpha.BeginAnimation(0, 30);
                    _replay.Alpha.BeginAnimation(0, 30);
                    ResourceProvider.AdManager.HideAd();
                }
                if (_replay.TouchIsWithinBounds(start, finish))
                {
                    _paused = false;
                    CompletionAction = GameCompletionAction.Replay;
                    ResourceProvider.AdManager.HideAd();
                }
            }
            else if(!_paused && _pause.TouchIsWithinBounds(start, finish))
                Pause();
        }

        private void InitializePauseSymbols()
        {
            // Shows the pause ad, dims the board and grows continue from the pause square to the
            // center while the pause button fades out on the same path.
            ResourceProvider.AdManager.ShowAd(AdUnit.Pause);
            _shade.Alpha.BeginAnimation(0, Constants.ColorAreaDim.Alpha, 30);
            _replay.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
            _continue.Bounds.BeginAnimation(_pauseFinishBounds, 30);
            _continue.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
            _abort.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
            _pause.Bounds.BeginAnimation(_pauseFinishBounds, 30);
            _pause.Alpha.BeginAnimation(0, 30);
            _pauseSymbols.Add(_replay);
            _pauseSymbols.Add(_continue);
            _pauseSymbols.Add(_abort);
        }

        private void CreatePauseSymbols()
        {
            // With ads, the symbols move down by half the ad height in board units, so they sit
            // under the banner.
            var beneathBanner = ResourceProvider.AdManager.CanShowAds
                ? ScreenToBoard(new Point(0, ResourceProvider.AdManager.AdSize.Height / 2))
                : ScreenToBoard(Point.Zero);
            // Each symbol is a square of 30% of the shorter screen side, placed at 15%, 50% and
            // 85% of the height.
            var symbolSize = Size.One * Math.Min(ScreenSizeInBoardUnits.Width, ScreenSizeInBoardUnits.Height) * 0.3f;
            _replay = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Redo), Constants.ColorReplay,
                                 new Rectangle(symbolSize, (ScreenSizeInBoardUnits.ToPoint() * new Point(0.5f, 0.15f)) + beneathBanner),
                                 GetDownDirection, true);
            _pauseFinishBounds = new Rectangle(symbolSize, (ScreenSizeInBoardUnits.ToPoint() * 0.5f) + beneathBanner);
            _continue = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Continue), Color.One,
                                   _pauseStartBounds,
                                   GetDownDirection, true);
            _abort = new Symbol(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Quit), Constants.ColorQuit,
                                 new Rectangle(symbolSize, (ScreenSizeInBoardUnits.ToPoint() * new Point(0.5f, 0.85f)) + beneathBanner),
                                 GetDownDirection, true);
        }

        #endregion

        public override bool CanPause
        {
            get { return true; }
        }

        private void HandleDiagonalTouch(Point start, Point finish, bool finished)
        {
            // Rounds both touch points to the nearest grid intersection.
            var gridStart = new Point((int)Math.Round(start.X), (int)Math.Round(start.Y));
            var gridFinish = new Point((int)Math.Round(finish.X), (int)Math.Round(finish.Y));
            var gridVector = gridFinish - gridStart;
            // Picks the cell between the start point and the drag direction: from (3,4) toward
            // (6,2), X stays 3 and Y drops to 3, giving cell (3,3).
            var position = new Point((gridStart.X > gridFinish.X) ? gridStart.X - 1 : gridStart.X, (gridStart.Y > gridFinish.Y) ? gridStart.Y - 1 : gridStart.Y);
            // A drag along a row or column, including a tap, cannot form a diagonal.
            var startIsTooCloseToFinish = (gridVector.X == 0) || (gridVector.Y == 0);
            // Clamps the drag to one step per axis, so the finish marker is always the diagonal
            // neighbour of the start: a vector of (3,-2) gives (1,-1).
            var gridMarkerDelta = ((gridVector.X <= -1) && (gridVector.Y <= -1))
                ? new Point(-1, -1)
                : ((gridVector.X <= -1) && (gridVector.Y >= 1))
                ? new Point(-1, 1)
                : ((gridVector.X >= 1) && (gridVector.Y <= -1))
                ? new Point(1, -1)
                : ((gridVector.X >= 1) && (gridVector.Y >= 1))
                ? new Point(1, 1)
                : Point.Zero;
            var markerFinish = gridStart + gridMarkerDelta;
            var startPointIsValid = WithinGridBounds(gridStart);
            var finishPointIsValid = WithinGridBounds(markerFinish);
            if (startPointIsValid && finishPointIsValid)
            {
                if (finished)
                    FinishDiagonal(start, finish, gridStart, markerFinish, position, startIsTooCloseToFinish);
                else if ((position.X >= 0) && (position.Y >= 0) &&
                    (position.X < BoardSize.Width + 1) && (position.Y < BoardSize.Height + 1))
                    UpdateDiagonalMarkers(gridStart, markerFinish, startIsTooCloseToFinish);
            }
        }

        private bool WithinGridBounds(Point point)
        {
            // Intersections run from 0 to the board size inclusive, since N cells have N+1 grid
            // lines.
            return ((point.X >= 0) && (point.Y >= 0) && (point.X <= BoardSize.Width) && (point.Y <= BoardSize.Height));
        }

        private void UpdateDiagonalMarkers(Point gridStart, Point markerFinish, bool startIsTooCloseToFinish)
        {
            // Marker fields are changed under a lock on the board instance.
            lock (this)
            {
                if (DiagonalStart == null)
                    DiagonalStart = new DiagonalMarker(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.DiagonalMarker), AudioProvider, gridStart);

                if (startIsTooCloseToFinish)
                {
                    if (DiagonalFinish != null)
                    {
                        DiagonalFinish.Remove();
                        DiagonalFinish = null;
                    }
                }
                else if ((DiagonalFinish == null) || (DiagonalFinish.Position != markerFinish))
                {
                    // A finish marker is never placed on the start point or while paused.
                    if ((DiagonalStart.Position != markerFinish) && !_paused)
                    {
                        if (DiagonalFinish != null)
                            DiagonalFinish.Remove();
                        DiagonalFinish = new DiagonalMarker(AddAnimationElement, ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.DiagonalMarker), AudioProvider, markerFinish);
                    }
                }
            }
        }

        private void FinishDiagonal(Point start, Point finish, Point gridStart, Point gridFinish, Point position, bool startIsTooCloseToFinish)
        {
            // Southeast means both coordinates move the same way: (2,2) to (3,3) is southeast,
            // (3,2) to (2,3) is not.
            var isSoutheast = ((gridStart.X < gridFinish.X) && (gridStart.Y < gridFinish.Y)) || ((gridStart.X > gridFinish.X) && (gridStart.Y > gridFinish.Y));
            var isTap = IsTap(start, finish);
            // A tap removes the diagonal in the cell under the finger; a drag targets the cell
            // between its endpoints.
            var targetLocationForRemoval = isTap ? start.Floor : position;
            Diagonal diagonalForRemoval = null;
            Diagonal newDiagonal = null;

            if ((position.X >= 0) && (position.Y >= 0) &&
                (position.X < BoardSize.Width) && (position.Y < BoardSize.Height))
            {
                // A diagonal that cannot interact or has disappeared is dropped from the map, so
                // the cell is treated as empty.
                if (Diagonals.TryGetValue(position, out newDiagonal) &&
                    ((!newDiagonal.CanInteract) || (newDiagonal.HasDisappeared)))
                {
                    Diagonals.Remove(newDiagonal.Position);
                    newDiagonal = null;
                }
            }

            // A tap always tries removal. A drag removes only when it will place a diagonal of the
            // other orientation, and frozen diagonals stay.
            if (isTap || (!startIsTooCloseToFinish && ((newDiagonal == null) || (newDiagonal.IsSoutheast != isSoutheast))))
            {
                if (Diagonals.TryGetValue(targetLocationForRemoval, out diagonalForRemoval) && !diagonalForRemoval.IsFrozen)
                {
                    diagonalForRemoval.Remove();
                    Diagonals.Remove(diagonalForRemoval.Position);
                    _playActions.Add(new DiagonalRemoval(FramesElapsed, diagonalForRemoval.Position));
                }
            }
            // Drawing the same orientation over an existing diagonal changes nothing, and drawing
            // the other orientation flips it; each change is logged with its frame.
            if (!startIsTooCloseToFinish && ((newDiagonal == null) || (newDiagonal.IsSoutheast != isSoutheast)))
            {
                AddDiagonal(new DiagonalInfo(position, isSoutheast));
                _playActions.Add(new DiagonalCreation(FramesElapsed, position, isSoutheast));
            }
        }
    }
}
