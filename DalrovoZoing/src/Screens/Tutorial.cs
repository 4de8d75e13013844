/*
 * Runs scripted lessons on a game board: each lesson's data becomes a Level, and a Finger widget
 * then acts out a queue of steps on it. After the entrance phase, the steps are chained through
 * completion callbacks. While a step presses the screen, the finger's movement is fed into the
 * board's touch handling each frame, and again with finished set when the gesture ends. Touches
 * from the player only show the forbidden symbol. Once the lesson is over, postgame builds a
 * dimmed overlay with replay, checkmark and quit buttons, and a touch on one of them sets
 * CompletionAction and ends the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dalrovo.MediaFramework.Graphics;
using Dalrovo.MediaFramework.Sound;
using Dalrovo.Zoing.Collections;
using Dalrovo.Zoing.GameUI;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.UI;
using Direction = Dalrovo.MediaFramework.Direction;

namespace Dalrovo.Zoing.Screens
{
    public sealed partial class Tutorial : Board
    {
        /// <summary>
        /// One lesson: board size, the lesson's goals, ships and extra walls, the predicate DoMain
        /// checks for success, and the finger script.
        /// </summary>
        private struct TutorialData
        {
            public int                                Width;
            public int                                Height;
            /// <summary>
            /// Passed unchanged to LevelInfo as its gate.
            /// </summary>
            public int                                Gate;
            public IEnumerable<Point>                 Goals;
            public IEnumerable<ShipInfo>              Ships;
            public IEnumerable<WallInfo>              Walls;
            /// <summary>
            /// Evaluated every frame in DoMain.
            /// </summary>
            public Func<Tutorial, bool>               CompletionChecker;
            /// <summary>
            /// Played in order by DoTutorialSteps, starting from the finger's current position.
            /// </summary>
            public IEnumerable<Step>                  Steps;
        }

        /// <summary>
        /// One move of the demonstration finger.
        /// </summary>
        private struct Step
        {
            /// <summary>
            /// Destination in board units; the move starts wherever the previous step left the
            /// finger.
            /// </summary>
            public Point                 Finish;
            /// <summary>
            /// When true, the move counts as a drag, and a finished touch is sent when it ends.
            /// </summary>
            public bool                  TouchScreen;
            /// <summary>
            /// Length in finger ticks, 60 per second.
            /// </summary>
            public int                   Duration;
            /// <summary>
            /// Passed to the finger as its completion checker for this move.
            /// </summary>
            public Func<Tutorial, bool>  CompletionCheck;

            /// <summary>
            /// Converts seconds to ticks and fills in a missing check.
            /// </summary>
            public Step(double destinationX, double destinationY, bool touchScreen, double seconds, Func<Tutorial, bool> completionCheck)
            {
                Finish          = new Point((float) destinationX, (float) destinationY);
                TouchScreen     = touchScreen;
                // The cast truncates: 2.5 seconds gives 150 ticks and 1.0 gives 60.
                Duration        = (int) (60 * seconds);
                // A null check becomes an always-true predicate, so the call in DoTutorialSteps
                // never meets a null delegate.
                CompletionCheck = completionCheck ?? (tutorial => true);
            }
        }

        /// <summary>
        /// The yield order fixes the tutorial numbers: the first lesson yielded is number 0 in All.
        /// </summary>
        private static IEnumerable<TutorialData> Tutorials
        {
            get
            {
                // The single pressed step moves the finger from (2.0, 0) to (3.0, 1), and its
                // check needs the first ship's X below 1.5.
                yield return new TutorialData
                {
                    Width             = 4,
                    Height            = 6,
                    Gate              = 600,
                    Goals             = new [] { new Point(2, 4) },
                    Ships             = new [] { new ShipInfo(ShipType.Hero, Direction.East, 0.5, 0.5, 0.025) },
                    Walls             = new WallInfo[0],
                    CompletionChecker = (tutorial) => tutorial.AchievedAllGoals,
                    Steps             = new []
                    {
                        new Step(destinationX: 2.4, destinationY: 2.4, touchScreen: false, seconds: 3.0, completionCheck: null),
                        new Step(destinationX: 2.0,   destinationY: 0, touchScreen: false, seconds: 2.5, completionCheck: null),
                        new Step(destinationX: 3.0,   destinationY: 1, touchScreen:  true, seconds: 1.5, completionCheck: (tutorial => tutorial.Ships.First().Position.X < 1.5)),
                        new Step(destinationX: 3.5,   destinationY: 1.5, touchScreen: false, seconds: 1.5, completionCheck: null),
                    },
                };

                // Like the first lesson but with a larger last ShipInfo value and two pressed
                // drags, each checked against the ship's X below 1.5.
                yield return new TutorialData
                {
                    Width             = 4,
                    Height            = 6,
                    Gate              = 660,
                    Goals             = new [] { new Point(2, 4) },
                    Ships             = new [] { new ShipInfo(ShipType.Hero, Direction.East, 0.5, 0.5, 0.030) },
                    Walls             = new WallInfo[0],
                    CompletionChecker = (tutorial) => tutorial.AchievedAllGoals,
                    Steps             = new []
                    {
                        new Step(destinationX: 2.4, destinationY: 2.4, touchScreen: false, seconds: 2.5, completionCheck: null),
                        new Step(destinationX: 2.0, destinationY: 1,   touchScreen: false, seconds: 1.5, completionCheck: null),
                        new Step(destinationX: 3.0, destinationY: 0,   touchScreen:  true, seconds: 1.0, completionCheck: (tutorial => tutorial.Ships.First().Position.X < 1.5)),
                        new Step(destinationX: 3.5, destinationY: 1.5, touchScreen: false, seconds: 3.0, completionCheck: null),
                        new Step(destinationX: 2.0, destinationY: 0,   touchScreen: false, seconds: 1.5, completionCheck: null),
                        new Step(destinationX: 3.0, destinationY: 1,   touchScreen:  true, seconds: 1.5, completionCheck: (tutorial => tutorial.Ships.First().Position.X < 1.5)),
                        new Step(destinationX: 3.5, destinationY: 1.5, touchScreen: false, seconds: 1.0, completionCheck: null),
                    },
                };

                // Three pressed steps. The last repeats the destination of the step before it, so
                // that press happens without the finger moving.
                yield return new TutorialData
                {
                    Width             = 4,
                    Height            = 6,
                    Gate              = 660,
                    Goals             = new [] { new Point(2, 4) },
                    Ships             = new [] { new ShipInfo(ShipType.Hero, Direction.East, 0.5, 0.5, 0.035) },
                    Walls             = new WallInfo[0],
                    CompletionChecker = (tutorial) => tutorial.AchievedAllGoals,
                    Steps             = new []
                    {
                        new Step(destinationX: 2.4, destinationY: 3.6, touchScreen: false, seconds: 2.5, completionCheck: null),
                        new Step(destinationX: 1,   destinationY: 1,   touchScreen: false, seconds: 1.5, completionCheck: null),
                        new Step(destinationX: 2.0, destinationY: 0,   touchScreen:  true, seconds: 1.0, completionCheck: (tutorial => tutorial.Ships.First().Position.X < 0.5)),
                        new Step(destinationX: 2.5, destinationY: 0.5, touchScreen: false, seconds: 1.0, completionCheck: null),
                        new Step(destinationX: 2.0, destinationY: 0,   touchScreen: false, seconds: 1.0, completionCheck: null),
                        new Step(destinationX: 3.0, destinationY: 1,   touchScreen:  true, seconds: 1.5, completionCheck: null),
                        new Step(destinationX: 3.5, destinationY: 1.5, touchScreen: false, seconds: 2.0, completionCheck: null),
                        new Step(destinationX: 1.5, destinationY: 0.5, touchScreen: false, seconds: 1.0, completionCheck: null),
                        new Step(destinationX: 1.5, destinationY: 0.5, touchScreen:  true, seconds: 1.5, completionCheck: (tutorial => tutorial.Ships.First().Position.X < 0.5)),
                        new Step(destinationX: 3.5, destinationY: 1.5, touchScreen: false, seconds: 1.0, completionCheck: null),
                    },
                };

                // Adds a second goal and two inner walls taken from the lesson's Walls. Its
                // pressed steps check either X or Y of the first ship, with thresholds of 2 or 4.
                yield return new TutorialData
                {
                    Width             = 4,
                    Height            = 6,
                    Gate              = 600,
                    Goals             = new [] { new Point(1, 4), new Point(2, 4) },
                    Ships             = new [] { new ShipInfo(ShipType.Hero, Direction.East, 0.5, 0.5, 0.040) },
                    Walls             = new [] { new WallInfo(new Point(1, 4), WallInfo.WallMask.North), new WallInfo(new Point(2, 4), WallInfo.WallMask.West) },
                    CompletionChecker = (tutorial) => tutorial.AchievedAllGoals,
                    Steps             = new []
                    {
                        new Step(destinationX: 2.4, destinationY: 3.6, touchScreen: false, seconds: 2.5, completionCheck: null),
                        new Step(destinationX: 1.0, destinationY: 0.0, touchScreen: false, seconds: 2.0, completionCheck: null),
                        new Step(destinationX: 0.0, destinationY: 1.0, touchScreen:  true, seconds: 1.0, completionCheck: (tutorial => tutorial.Ships.First().Position.X > 2)),
                        new Step(destinationX: 0.0, destinationY: 4.0, touchScreen: false, seconds: 1.0, completionCheck: null),
                        new Step(destinationX: 1.0, destinationY: 5.0, touchScreen:  true, seconds: 1.0, completionCheck: (tutorial => tutorial.Ships.First().Position.Y < 4)),
                        new Step(destinationX: 1.0, destinationY: 5.0, touchScreen: false, seconds: 0.5, completionCheck: null),
                        new Step(destinationX: 1.0, destinationY: 4.0, touchScreen: false, seconds: 0.5, completionCheck: null),
                        new Step(destinationX: 2.0, destinationY: 5.0, touchScreen:  true, seconds: 1.0, completionCheck: (tutorial => tutorial.Ships.First().Position.Y < 4)),
                        new Step(destinationX: 1.0, destinationY: 5.0, touchScreen: false, seconds: 0.5, completionCheck: null),
                        new Step(destinationX: 2.0, destinationY: 6.0, touchScreen:  true, seconds: 1.0, completionCheck: (tutorial => tutorial.Ships.First().Position.Y < 4)),
                        new Step(destinationX: 2.0, destinationY: 6.0, touchScreen: false, seconds: 1.0, completionCheck: null),
                        new Step(destinationX: 3.0, destinationY: 5.0, touchScreen:  true, seconds: 1.0, completionCheck: (tutorial => tutorial.Ships.First().Position.X < 2)),
                        new Step(destinationX: 3.5, destinationY: 3.5, touchScreen: false, seconds: 1.0, completionCheck: null),
                    },
                };
            }
        }

        /// <summary>
        /// Wraps lesson data in a Level. The score saver does nothing because lessons keep no
        /// scores; the level starts as unlocked but not yet played.
        /// </summary>
        private static Level GetLevel(TutorialData tutorialData, Func<string, string> uniqueIdGenerator, int levelNumber)
        {
            // Walls are the generated border plus the lesson's own walls, and no diagonals or
            // required stars are used.
            return new Level(
                scoreSaver             : () => { },
                info                   : new LevelInfo(
                                            width              : tutorialData.Width,
                                            height             : tutorialData.Height,
                                            walls              : GetWalls(tutorialData.Width, tutorialData.Height, tutorialData),
                                            goals              : tutorialData.Goals,
                                            ships              : tutorialData.Ships,
                                            diagonals          : new DiagonalInfo[0],
                                            gate               : tutorialData.Gate,
                                            requiredStars      : 0,
                                            uniqueIdGenerator  : uniqueIdGenerator
                                         ),
                score                  : int.MaxValue - 1,
                number                 : levelNumber
            );
        }

        /// <summary>
        /// Encloses a width-by-height board. Top and bottom edges use North flags at y = 0 and y =
        /// height, and left and right edges use West flags at x = 0 and x = width. For the 4 by 6
        /// lessons this yields 3 + 6 + 10 = 19 border walls before the lesson walls.
        /// </summary>
        private static IEnumerable<WallInfo> GetWalls(int width, int height, TutorialData tutorialData)
        {
            // The corner points carry the flags that the loops below skip by starting at 1.
            yield return new WallInfo(new Point(0,     0),      WallInfo.WallMask.North | WallInfo.WallMask.West);
            yield return new WallInfo(new Point(width, 0),      WallInfo.WallMask.West);
            yield return new WallInfo(new Point(0,     height), WallInfo.WallMask.North);

            // x runs from 1 to width - 1. With the North flags at x = 0 from the corner entries,
            // the whole top and bottom are covered.
            for (int x = 1; x < width; ++x)
            {
                yield return new WallInfo(new Point(x, 0),      WallInfo.WallMask.North);
                yield return new WallInfo(new Point(x, height), WallInfo.WallMask.North);
            }

            // y runs from 1 to height - 1. With the West flags at y = 0, the whole left and right
            // sides are covered.
            for (int y = 1; y < height; ++y)
            {
                yield return new WallInfo(new Point(0,     y), WallInfo.WallMask.West);
                yield return new WallInfo(new Point(width, y), WallInfo.WallMask.West);
            }

            // Lesson walls come last, so the fourth lesson yields 21 walls in all.
            foreach (var w in tutorialData.Walls)
                yield return w;
        }

        /// <summary>
        /// Built once from the lazy Tutorials sequence, so each access to All[n] returns the same
        /// TutorialData.
        /// </summary>
        private static TutorialData[] All = Tutorials.ToArray();

        /// <summary>
        /// tutorialNumber indexes All directly; a value outside 0 to TutorialCount - 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal Tutorial(int tutorialNumber, ResourceProvider resourceProvider) : this(tutorialNumber, All[tutorialNumber], resourceProvider) { }

        /// <summary>
        /// The three postgame buttons stay null until DoPostgame first builds them.
        /// </summary>
        private Symbol       _checkmark;
        private Symbol       _replay;
        private Symbol       _quit;
        private Finger       _finger;
        /// <summary>
        /// Made visible while the player touches during the demonstration, and hidden again when
        /// the touch finishes.
        /// </summary>
        private Symbol       _forbidden;
        /// <summary>
        /// Makes DoPostgame build the overlay and buttons only on its first call.
        /// </summary>
        private bool         _waitingForExitNavigation;
        /// <summary>
        /// Set when a postgame touch lands on a button; DoPostgame then returns true.
        /// </summary>
        private bool         _shouldExit;
        /// <summary>
        /// Holds the dim overlay and the buttons, drawn through UpperWidgetsToRender.
        /// </summary>
        private WidgetSet<Symbol> _navigationElements;

        public int TutorialNumber { get; }
        /// <summary>
        /// Four with the lessons above; the checkmark chooses NextLevel only below the last index.
        /// </summary>
        public static int TutorialCount => All.Length;

        /// <summary>
        /// The finger advances one tick per animation frame after the base board animates.
        /// </summary>
        public override void Animate()
        {
            base.Animate();
            _finger.Tick();
        }

        /// <summary>
        /// The result is true only when the base reports true and either Quit was chosen or the
        /// lesson's CompletionChecker passes.
        /// </summary>
        protected override bool DoMain()
        {
            // While a pressed step runs, each frame sends the previous and current finger centres
            // as an unfinished touch. HandleTouch gets screen coordinates and the base handler
            // gets board coordinates.
            if (_finger.IsBeingAnimated && _finger.IsTouchingScreen)
            {
                HandleTouch (BoardToScreen(_finger.Bounds.PreviousValue.Center), BoardToScreen(_finger.Bounds.Value.Center), finished: false);
                // This calls the base handler directly, bypassing this class's override, which
                // would treat the touch as input from the player.
                base.HandleBoardTouch(_finger.Bounds.PreviousValue.Center, _finger.Bounds.Value.Center, finished: false);
            }

            return base.DoMain() && (CompletionAction == GameCompletionAction.Quit || All[TutorialNumber].CompletionChecker(this));
        }

        /// <summary>
        /// Starts the finger script only after the base entrance finishes, and passes the base
        /// result through.
        /// </summary>
        protected override bool DoEntranceFinish()
        {
            if (base.DoEntranceFinish())
            {
                // A fresh queue is built from the lesson's steps on each call, so the script
                // always starts from its first step.
                DoTutorialSteps(new Queue<Step>(All[TutorialNumber].Steps));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plays one step and schedules the rest. The same queue is captured by each callback, and
        /// each completion dequeues the next step. An empty queue ends the chain and leaves the
        /// finger where it stopped.
        /// </summary>
        private void DoTutorialSteps(Queue<Step> queue)
        {
            if (queue.Count > 0)
            {
                Step step = queue.Dequeue();
                // For a pressed step, the final finger segment is sent with finished set to both
                // handlers before the next step starts. Other steps just continue the chain.
                Action gestureCompleteCallback = step.TouchScreen ?
                    () => { HandleTouch(BoardToScreen(_finger.Bounds.PreviousValue.Center), BoardToScreen(_finger.Bounds.Value.Center), finished: true); base.HandleBoardTouch(_finger.Bounds.PreviousValue.Center, _finger.Bounds.Value.Center, finished: true); DoTutorialSteps(queue); } :
                    () => DoTutorialSteps(queue);

                // Starting from the finger's current centre keeps consecutive steps joined, for
                // example (2.4, 2.4) followed by (2.0, 0) in the first lesson.
                _finger.BeginAnimation
                (
                    start              : _finger.Bounds.Value.Center,
                    finish             : step.Finish,
                    isTouchingScreen   : step.TouchScreen,
                    duration           : step.Duration,
                    completionChecker  : () => (step.CompletionCheck(this)),
                    completionAction   : gestureCompleteCallback
                );
            }
        }

        /// <summary>
        /// Player touches handled here never reach the base board handler, so the player can't
        /// steer the ships during a lesson. Only the finger's own input does that, through the
        /// direct base calls.
        /// </summary>
        protected override void HandleBoardTouch(Point start, Point finish, bool finished)
        {
            // A touch counts as the finger's own when its end point matches the finger's centre
            // within 0.0001 on both axes.
            bool isTouchFromFinger = Math.Abs(_finger.Bounds.Value.Center.X - finish.X) < 0.0001 && Math.Abs(_finger.Bounds.Value.Center.Y - finish.Y) < 0.0001;

            // Button choice happens only on a finished touch in postgame.
            if (State == ScreenState.Postgame && finished)
            {
                // Both the start and the end of the touch must lie inside the same button's
                // bounds. If more than one button contains them, the first in replay, checkmark,
                // quit order wins.
                ControllableWidget control = new Symbol[] {_replay, _checkmark, _quit}.Where(widget => start.IsWithinBounds(widget.Bounds.Value) && finish.IsWithinBounds(widget.Bounds.Value)).FirstOrDefault();

                // A miss returns before the visibility logic below, leaving _forbidden unchanged.
                if (control == null)
                    return;
                else
                {
                    // On the last tutorial the checkmark maps to Quit, since there is no next
                    // level. For example, with TutorialCount 4 that happens when TutorialNumber is
                    // 3.
                    CompletionAction =
                        (control == _replay) ? GameCompletionAction.Replay :
                        (control == _checkmark && TutorialNumber < (TutorialCount - 1)) ? GameCompletionAction.NextLevel :
                        GameCompletionAction.Quit;
                    _shouldExit      = true;
                }
            }
            else if (!isTouchFromFinger)
            {
                // Shows the symbol for any player touch outside the postgame-finished case.
                _forbidden.Alpha.Value = 1f;
            }
            
            // A finished player touch, or any touch in postgame, hides it again. So the symbol
            // stays visible only while an unfinished drag is in progress before postgame.
            if (!isTouchFromFinger)
            {
                if (finished || State == ScreenState.Postgame)
                    _forbidden.Alpha.Value = 0f;
            }
        }

        /// <summary>
        /// Returns false on the first call after building the overlay. Later calls return true once
        /// Quit is the completion action or a button was pressed.
        /// </summary>
        protected override bool DoPostgame()
        {
            if (!_waitingForExitNavigation)
            {
                _waitingForExitNavigation = true;

                // The dim square is 1.1 times the screen size, so it covers the whole screen
                // around its centre.
                Symbol dim = new Symbol
                (
                    renderer                 : AddAnimationElement,
                    baseGraphic              : ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.SolidSquare),
                    baseColor                : new Color(0, 0, 0, 0.6f),
                    bounds                   : new Rectangle(ScreenSizeInBoardUnits * 1.1f, CenterOfScreenInBoardUnits),
                    directionProvider        : () => (Direction.None),
                    doSwell                  : false
                );

                // Each postgame widget fades in from alpha 0 to 1 over the same duration.
                dim.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
                _navigationElements.Add(dim);

                // 30% of the smaller screen side. A screen 4 by 6 board units in size gives a
                // 1.2-unit square.
                Size desiredSize = Size.One * Math.Min(ScreenSizeInBoardUnits.Width, ScreenSizeInBoardUnits.Height) * 0.30f;

                // Sits at the horizontal centre, 15% down the board; a 4 by 6 board places it at
                // (2, 0.9).
                _replay = new Symbol
                (
                    renderer                 : AddAnimationElement,
                    baseGraphic              : ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Redo),
                    baseColor                : Constants.ColorReplay,
                    bounds                   : new Rectangle(desiredSize, BoardSize.ToPoint() * new Point(0.5f, 0.15f)),
                    directionProvider        : GetDownDirection,
                    doSwell                  : true
                );

                _replay.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
                _navigationElements.Add(_replay);

                // Drawn 1.2 times larger than the other buttons, at the screen centre.
                _checkmark = new Symbol
                (
                    renderer                 : AddAnimationElement,
                    baseGraphic              : ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Checkmark),
                    baseColor                : Constants.ColorCheckmark,
                    bounds                   : new Rectangle(desiredSize * 1.2f, CenterOfScreenInBoardUnits),
                    directionProvider        : GetDownDirection,
                    doSwell                  : true
                );

                _checkmark.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
                _navigationElements.Add(_checkmark);

                // Mirrors the replay button at 85% of the board height, for example (2, 5.1) on a
                // 4 by 6 board.
                _quit = new Symbol
                (
                    renderer                 : AddAnimationElement,
                    baseGraphic              : ResourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Quit),
                    baseColor                : Constants.ColorQuit,
                    bounds                   : new Rectangle(desiredSize, BoardSize.ToPoint() * new Point(0.5f, 0.85f)),
                    directionProvider        : GetDownDirection,
                    doSwell                  : true
                );

                _quit.Alpha.BeginAnimation(0, 1, Constants.AnimationDuration);
                _navigationElements.Add(_quit);

                return false;
            }

            // _shouldExit is set only by HandleBoardTouch after a button hit.
            return (CompletionAction == GameCompletionAction.Quit || _shouldExit);
        }

        /// <summary>
        /// From the base upper widgets, only the first TextString is kept. After it come the
        /// navigation elements, the finger and the forbidden symbol, in that order.
        /// </summary>
        protected override IEnumerable<Widget> UpperWidgetsToRender
        {
            get
            {
                Widget countdownText = base.UpperWidgetsToRender.FirstOrDefault(c => c is TextString);

                if (countdownText != null)
                    yield return countdownText;

                foreach (Symbol widget in _navigationElements)
                    yield return widget;

                // Always yielded, so the finger is rendered even when it has no steps left.
                yield return _finger;
                yield return _forbidden;
            }
        }

        /// <summary>
        /// Passes the base lower widgets through unchanged.
        /// </summary>
        protected override IEnumerable<Widget> LowerWidgetsToRender
        {
            get
            {
                foreach (Widget widget in base.LowerWidgetsToRender)
                    yield return widget;
            }
        }

        /// <summary>
        /// Tutorials can always be paused.
        /// </summary>
        public override bool CanPause => true;
    }
}
