/*
 * Builds and draws the end-of-game panel: the timed score against the best score with a comparison
 * glyph and a face, the stars, a screenshot with a share button once it loads, and replay,
 * continue and quit buttons. The constructor creates the children and fades most of them in, while
 * CalculateWidgetBounds lays them out for the current down direction. Each render first tries to
 * create the screenshot symbols, then recomputes the layout, moves every child to it if it
 * changed, and draws them. DetermineContinueAction turns a touch into the chosen action.
 */
using Dalrovo.MediaFramework;
using Dalrovo.MediaFramework.Graphics;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Color = Dalrovo.MediaFramework.Graphics.Color;

namespace Dalrovo.Zoing.UI
{
    public class ScoreSummary : ControllableWidget
    {
        private readonly TextString _scoreString;
        private readonly TextString _bestScoreString;
        private readonly Symbol _comparison;
        private readonly Stars _stars;
        private readonly Symbol _face;
        /// <summary>
        /// The screenshot arrives as a task, so the panel can be shown before the image is ready.
        /// </summary>
        private readonly Task<Image> _screenshotProvider;
        private readonly Action _screenshotInitializer;
        /// <summary>
        /// _screenshot and _share stay null until _screenshotInitializer sees the task completed;
        /// every use of them checks for null.
        /// </summary>
        private Symbol _screenshot;
        private Symbol _share;
        private readonly Symbol _replay;
        private readonly Symbol _continue;
        private readonly Symbol _quit;
        /// <summary>
        /// Kept so a touch on the lock icon is not treated as a request for the next level.
        /// </summary>
        private readonly bool _nextLevelLocked;
        private readonly Action _sharer;

        public ScoreSummary(
            Action<MediaTools.AnimationElement> renderer,
            Func<Direction> directionProvider,
            MediaTools.TextureFactory textureFactory,
            Rectangle bounds,
            TextString scoreTextString,
            int score,
            int bestScore,
            Stars stars,
            bool nextLevelLocked,
            Task<Image> screenshot,
            Action sharer)
            : base(renderer, bounds, directionProvider, true)
        {
            if (scoreTextString == null)
            {
                throw new ArgumentNullException("scoreTextString");
            }

            _nextLevelLocked = nextLevelLocked;
            _screenshotProvider = screenshot;
            _sharer = sharer;

            // This first layout gives the starting rectangles; DoRender recomputes it every frame.
            var wb = CalculateWidgetBounds();

            string scoreString;
            string bestScoreString;
            // Both strings come from the same call, so they share one format.
            GetScoreString(score, out scoreString, bestScore, out bestScoreString);

            _scoreString = scoreTextString;
            _scoreString.Text = scoreString;
            _scoreString.BaseColor = Constants.ColorText;
            _scoreString.Alpha.SetValue(Constants.ColorText.Alpha);
            _scoreString.Alpha.BeginAnimation(1.0f, Constants.AnimationDuration);
            _scoreString.TextRotation = TextString.RotationMethod.AllText;

            // The best-score text starts in the same rectangle as the score text; DoRender then
            // moves it to its own slot.
            _bestScoreString = new TextString(
                renderer, 
                x => textureFactory.GetCharacter(x), 
                _scoreString.Bounds.Value, 
                Constants.ColorText,
                directionProvider,
                TextString.RotationMethod.AllText)
            {
                Text = (bestScore == int.MaxValue) ? "..." : bestScoreString
            };

            _bestScoreString.Alpha.BeginAnimation(0, 1.0f, Constants.AnimationDuration);

            var comparisonDefinedTexture = MediaTools.DefinedTexture.LessThan;
            var faceDefinedTexture = MediaTools.DefinedTexture.FaceSmile;
            var faceRotation = 0f;
            var faceColor = Constants.ColorSmile;

            // Lower scores get the smile. A higher score gets the frown, with both the face and
            // the comparison glyph turned by pi. A tie swaps the glyph to EqualTo and keeps the
            // smile.
            if (score > bestScore)
            {
                faceDefinedTexture = MediaTools.DefinedTexture.FaceFrown;
                faceRotation = (float)Math.PI;
                faceColor = Constants.ColorFrown;
            }
            else if (score == bestScore)
            {
                comparisonDefinedTexture = MediaTools.DefinedTexture.EqualTo;
            }

            var comparisonGraphic = textureFactory.GetGraphicElement(comparisonDefinedTexture);
            comparisonGraphic.RotateTo(faceRotation);

            _comparison = new Symbol(
                    Renderer,
                    comparisonGraphic,
                    Constants.ColorText,
                    wb.Comparison,
                    GetDownDirection,
                    false);

            _comparison.Alpha.BeginAnimation(0, 1.0f, Constants.AnimationDuration);

            _stars = stars;

            _face = new Symbol(
                Renderer,
                textureFactory.GetGraphicElement(faceDefinedTexture),
                faceColor,
                wb.Face,
                GetDownDirection,
                false);

            _face.Alpha.BeginAnimation(0, 0.6f, Constants.AnimationDuration);

            // This runs at the start of every DoRender. It does nothing until the screenshot task
            // has completed and builds the two symbols only once, because _screenshot is no longer
            // null afterwards.
            _screenshotInitializer = () =>
                {
                    if (_screenshot == null && _screenshotProvider.IsCompleted)
                    {
                        // Worked out again, as the down direction may have changed since the panel
                        // was built.
                        wb = CalculateWidgetBounds();
                        // Reading Result here does not block, because the task is already known to
                        // be completed.
                        _screenshot = new Symbol(
                                Renderer,
                                textureFactory.GetGraphicElement(_screenshotProvider.Result),
                                Color.One,
                                wb.Screenshot,
                                GetDownDirection,
                                false);
                        _share = new Symbol(
                                Renderer,
                                textureFactory.GetGraphicElement(MediaTools.DefinedTexture.Share),
                                Constants.ColorText,
                                wb.Share,
                                GetDownDirection,
                                true);
                    }
                };

            _replay = new Symbol(
                    Renderer,
                    textureFactory.GetGraphicElement(MediaTools.DefinedTexture.Redo),
                    Constants.ColorReplay,
                    wb.Replay,
                    GetDownDirection,
                    true);

            _replay.Alpha.BeginAnimation(0, 1.0f, Constants.AnimationDuration);

            // When the next level is locked, a lock icon takes the continue slot without swelling.
            _continue = nextLevelLocked ?
                 new Symbol(
                     Renderer,
                     textureFactory.GetGraphicElement(MediaTools.DefinedTexture.Lock),
                     Constants.ColorLockIcon,
                     wb.Continue,
                     GetDownDirection,
                     false)
                :
                new Symbol(
                        Renderer,
                        textureFactory.GetGraphicElement(MediaTools.DefinedTexture.Checkmark),
                        Constants.ColorCheckmark,
                        wb.Continue,
                        GetDownDirection,
                        true);

            _continue.Alpha.BeginAnimation(0, 1.0f, Constants.AnimationDuration);

            _quit = new Symbol(
                Renderer,
                textureFactory.GetGraphicElement(MediaTools.DefinedTexture.Quit),
                Constants.ColorQuit,
                wb.Quit,
                GetDownDirection,
                true);

            _quit.Alpha.BeginAnimation(0, 1.0f, Constants.AnimationDuration);
        }

        /// <summary>
        /// Scores are counted in sixtieths of a second. For example, 150 gives 2.5 s, shown as
        /// "2.50".
        /// </summary>
        public static void GetScoreString(int score, out string scoreString, int bestScore, out string bestScoreString)
        {
            var timeSpan = TimeSpan.FromSeconds(score / 60.0);
            var bestTimeSpan = TimeSpan.FromSeconds(bestScore / 60.0);

            scoreString = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", timeSpan.TotalSeconds);
            bestScoreString = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", bestTimeSpan.TotalSeconds);

            // If either time reaches a minute, both strings switch to minutes:seconds.hundredths.
            // For example, 3750 gives 62.5 s, shown as "1:02.50". A best score of int.MaxValue
            // marks a missing best time and never triggers the switch.
            if (timeSpan.TotalMinutes >= 1 || (bestTimeSpan.TotalMinutes >= 1 && bestScore != int.MaxValue))
            {
                scoreString = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:0}:{1:00}.{2:00}",
                    Math.Floor(timeSpan.TotalMinutes),
                    timeSpan.Seconds,
                    Math.Floor(timeSpan.Milliseconds / 10d));

                bestScoreString = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:0}:{1:00}.{2:00}",
                    Math.Floor(bestTimeSpan.TotalMinutes),
                    bestTimeSpan.Seconds,
                    Math.Floor(bestTimeSpan.Milliseconds / 10d));
            }
        }

        /// <summary>
        /// Holds one target rectangle for each child of the panel.
        /// </summary>
        class WidgetBounds
        {
            public Rectangle Score;
            public Rectangle BestScore;
            public Rectangle Comparison;
            public Rectangle Face;
            public Rectangle Star;
            public Rectangle Screenshot;
            public Rectangle Share;
            public Rectangle Replay;
            public Rectangle Continue;
            public Rectangle Quit;
        }

        /// <summary>
        /// Builds the layout from the current down direction. Down and Left use one arrangement,
        /// and Up and Right use a mirrored-order arrangement. Left and Up are then reflected
        /// through the panel centre.
        /// </summary>
        private WidgetBounds CalculateWidgetBounds()
        {
            var result = new WidgetBounds();

            var downDirection = GetDownDirection();

            if ((downDirection == Direction.Down) || (downDirection == Direction.Left))
            {
                // The first argument selects the split axis and the second the gap. The weights
                // 50, 30 and 20 give the score area, the screenshot area and the action area.
                var panels = this.Bounds.Value.Split(true, 0.01f, 50, 30, 20);

                // The face takes the centre square of the score area, so the score text is drawn
                // over it.
                result.Face = panels[0].CenteredSquare;

                var scoreSubpanels = panels[0].Split(true, 0.00f, 27, 27, 27, 19);

                result.Score = scoreSubpanels[0];
                result.Comparison = scoreSubpanels[1].CenteredSquare;
                result.BestScore = scoreSubpanels[2];
                result.Star = scoreSubpanels[3];

                // The screenshot square is halved so the share button can sit in the bottom square
                // of one half.
                var screenshotSubpanels = panels[1].CenteredSquare.Split(false, 0.00f, 1, 1);

                result.Screenshot = panels[1].CenteredSquare;
                result.Share = screenshotSubpanels[1].BottomSquare;

                var actionSubpanels = panels[2].Split(false, 0.02f, 1, 1, 1);

                result.Replay = actionSubpanels[0].CenteredSquare;
                result.Continue = actionSubpanels[1].CenteredSquare;
                result.Quit = actionSubpanels[2].CenteredSquare;
            }
            else
            {
                // Same three areas in the reverse order: actions, screenshot, score.
                var panels = this.Bounds.Value.Split(true, 0.02f, 20, 30, 50);

                var actionSubpanels = panels[0].Split(false, 0.05f, 1, 1, 1);

                result.Replay = actionSubpanels[0].CenteredSquare;
                result.Continue = actionSubpanels[1].CenteredSquare;
                result.Quit = actionSubpanels[2].CenteredSquare;

                var screenshotSubpanels = panels[1].CenteredSquare.Split(false, 0.00f, 1, 1);

                result.Screenshot = panels[1].CenteredSquare;
                result.Share = screenshotSubpanels[0].BottomSquare;

                result.Face = panels[2].CenteredSquare;

                // Here the stars take 19% of the score area, and the rest holds the two scores and
                // the comparison, stacked in the other direction.
                var scoreSubpanels = panels[2].Split(true, 0.00f, 19, 81);

                result.Star = scoreSubpanels[0];

                var textSubpanels = scoreSubpanels[1].Split(false, 0.00f, 1, 1, 1);

                result.Score = textSubpanels[2];
                result.Comparison = textSubpanels[1].CenteredSquare;
                result.BestScore = textSubpanels[0];
            }

            // Each rectangle is moved by twice its offset from the panel centre, which is a point
            // reflection. For example, with the centre at (0,0), a rectangle centred at (3,1)
            // moves by (-6,-2) to (-3,-1).
            if ((downDirection == Direction.Left) || (downDirection == Direction.Up))
            {
                var imagePoint = this.Bounds.Value.Center;

                result.Score += 2 * (imagePoint - result.Score.Center);
                result.BestScore += 2 * (imagePoint - result.BestScore.Center);
                result.Comparison += 2 * (imagePoint - result.Comparison.Center);
                result.Face += 2 * (imagePoint - result.Face.Center);
                result.Star += 2 * (imagePoint - result.Star.Center);
                result.Screenshot += 2 * (imagePoint - result.Screenshot.Center);
                result.Share += 2 * (imagePoint - result.Share.Center);
                result.Replay += 2 * (imagePoint - result.Replay.Center);
                result.Continue += 2 * (imagePoint - result.Continue.Center);
                result.Quit += 2 * (imagePoint - result.Quit.Center);
            }

            return result;
        }

        protected override void DoTickLogic()
        {
            _face.Tick();
            _comparison.Tick();
            _scoreString.Tick();
            _bestScoreString.Tick();
            _stars.Tick();
            // The screenshot and share symbols are ticked only once they exist.
            _screenshot?.Tick();
            _share?.Tick();
            _replay.Tick();
            _continue.Tick();
            _quit.Tick();
        }

        protected override void DoRender()
        {
            // This must run before the layout step so a newly loaded screenshot joins this frame's
            // layout and drawing.
            _screenshotInitializer();

            var wb = CalculateWidgetBounds();

            // Only the score rectangle is compared, as a sign that the whole layout changed. When
            // it has, all children animate to their new rectangles over half the usual duration.
            if (_scoreString.Bounds.TargetValue != wb.Score)
            {
                _scoreString.Bounds.BeginAnimation(wb.Score, Constants.AnimationDuration / 2);
                _bestScoreString.Bounds.BeginAnimation(wb.BestScore, Constants.AnimationDuration / 2);
                _comparison.Bounds.BeginAnimation(wb.Comparison, Constants.AnimationDuration / 2);
                _face.Bounds.BeginAnimation(wb.Face, Constants.AnimationDuration / 2);
                _stars.Bounds.BeginAnimation(wb.Star, Constants.AnimationDuration / 2);

                _screenshot?.Bounds.BeginAnimation(wb.Screenshot, Constants.AnimationDuration / 2);
                _share?.Bounds.BeginAnimation(wb.Share, Constants.AnimationDuration / 2);

                _replay.Bounds.BeginAnimation(wb.Replay, Constants.AnimationDuration / 2);
                _continue.Bounds.BeginAnimation(wb.Continue, Constants.AnimationDuration / 2);
                _quit.Bounds.BeginAnimation(wb.Quit, Constants.AnimationDuration / 2);
            }

            // The face is drawn first so the score text and comparison appear on top of it.
            _face.Render();
            _comparison.Render();
            _scoreString.Render();
            _bestScoreString.Render();
            _stars.Render();
            _screenshot?.Render();
            _share?.Render();
            _replay.Render();
            _continue.Render();
            _quit.Render();
        }

        /// <summary>
        /// Checks are made in a fixed order: replay, then quit, then continue when the next level
        /// is unlocked.
        /// </summary>
        public GameCompletionAction DetermineContinueAction(Point start, Point finish)
        {
            if (_replay.TouchIsWithinBounds(start, finish))
            {
                return GameCompletionAction.Replay;
            }

            if (_quit.TouchIsWithinBounds(start, finish))
            {
                return GameCompletionAction.Quit;
            }

            // ReSharper disable once InvertIf
            if (!_nextLevelLocked && _continue.TouchIsWithinBounds(start, finish))
            {
                return GameCompletionAction.NextLevel;
            }

            // ReSharper disable once InvertIf
            if (_screenshot != null && (_screenshot.TouchIsWithinBounds(start, finish) || _share.TouchIsWithinBounds(start, finish)))
            {
                // A touch on the screenshot or share button calls the sharer but still returns
                // None, so the panel stays open.
                _sharer();
            }

            return GameCompletionAction.None;
        }
    }
}
