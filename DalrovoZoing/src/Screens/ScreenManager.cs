/*
 * Runs the screen flow and the frame loop. The constructor loads the saved level number and either
 * restores a saved board or builds the first screen from the asset kind. Each RenderFrame animates
 * a number of steps based on elapsed time and then draws one frame. Before every step,
 * ProcessScreenType checks whether the current screen has exited and, if so, builds the next one
 * from the screen type and the completion action. Two PerformanceData objects track animation
 * steps and rendered frames; they are reset on every screen change, and benchmark mode reports
 * them in fifteen-minute cycles.
 */
namespace Dalrovo.Zoing.Screens
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrovo.Infrastructure;
    using Dalrovo.Infrastructure.Analytics;
    using Dalrovo.MediaFramework.Graphics;
    using Dalrovo.Zoing.GameUI;
    using Dalrovo.Zoing.Levels;
    using Dalrovo.Zoing.UI;



    public class ScreenManager
    {
        private readonly ResourceProvider _resourceProvider;
        /// <summary>
        /// Counts animation steps, while the render stats below count drawn frames; both are
        /// cleared whenever the screen changes.
        /// </summary>
        private readonly PerformanceData _animationStats;
        private readonly PerformanceData _renderStats;
        /// <summary>
        /// Given the number of milliseconds to wait so that rendering stays near 60 frames per
        /// second.
        /// </summary>
        private readonly Action<int> _sleeper;
        private readonly AssetType _assetType;
        private readonly bool _showFinger;

        private static readonly TimeSpan _BenchmarkCycleDuration = new TimeSpan(0, 15, 0);

        /// <summary>
        /// Animation steps per rendered frame in NoGraphics mode; DoBenchmark moves it up or down
        /// by one after each frame.
        /// </summary>
        private int _benchmarkNoGraphicsTicksNeeded = 200;

        private Level _level;
        private BoardScreen _screen;
        /// <summary>
        /// Says what kind of object _screen is; ProcessScreenType casts _screen according to it, so
        /// the two must always be changed together.
        /// </summary>
        private ScreenType _screenType;

        /// <summary>
        /// Left at default(DateTime) until the first benchmark cycle starts.
        /// </summary>
        private DateTime _benchmarkStart;
        private int _benchmarkCycleCount;
        /// <summary>
        /// Left at default(DateTime) until the first checkpoint, which only records the time.
        /// </summary>
        private DateTime _previousBenchmarkStatusTime;



        #region Constructor



        public ScreenManager(ResourceProvider resourceProvider, Action<int> sleeper, AssetType assetType, bool showFinger)
        {
            resourceProvider.Logger.LogDebug("new " + typeof(ScreenManager).Name, true);

            _resourceProvider = resourceProvider;
            // This level is what a start screen opens on unless a saved game or the player picks
            // another.
            _level = _resourceProvider.LevelManager.GetLevel(_resourceProvider.Settings.LevelNumber);
            // Both stats objects get the same arguments; the last one is whether benchmark mode is
            // on.
            _animationStats = new PerformanceData(new TimeSpan(0, 0, 0, 0, 500), 10000, Constants.HasMode(RunModes.Benchmark));
            _renderStats = new PerformanceData(new TimeSpan(0, 0, 0, 0, 500), 10000, Constants.HasMode(RunModes.Benchmark));
            _sleeper = sleeper;
            // None makes the first ProcessScreenType choose the screen from the asset kind.
            _screenType = ScreenType.None;
            _assetType = assetType;
            _showFinger = showFinger;

            // Called last because it relies on _level, the stats, _assetType and _showFinger being
            // set.
            InitializeScreen();
        }



        #endregion // Constructor


        #region Methods



        public void SaveGame()
        {
            if (_screen != null)
            {
                // Any screen that is not a Board is skipped, so nothing is saved from such
                // screens.
                var board = _screen as Board;

                // Tutorials are never saved; only ordinary boards persist their state, once their
                // entrance has placed the goals, diagonals and ships.
                if ((board != null) && !(board is Tutorial) && board.State >= ScreenState.EntranceFinish)
                {
                    _resourceProvider.SavedGameManager.SaveGame(board.SavedGameDetails);
                }
            }
        }



        /// <summary>
        /// The board is paused only when the screen is a Board, but the stats are paused for every
        /// screen type.
        /// </summary>
        public void PauseScreen()
        {
            var board = _screen as Board;

            if (board != null)
            {
                board.Pause();
            }

            _animationStats.Paused = true;
            _renderStats.Paused = true;
        }



        /// <summary>
        /// Only the stats are unpaused here; this method does not undo the board's Pause.
        /// </summary>
        public void ResumeScreen()
        {
            _animationStats.Paused = false;
            _renderStats.Paused = false;
        }



        public void HandleTouch(Point start, Point finish, bool finished)
        {
            // Touches are dropped while no screen exists.
            if (_screen != null)
            {
                _screen.HandleTouch(start, finish, finished);
            } // if (_screen != null)
        }



        /// <summary>
        /// Does nothing while the current screen is still running; it only builds a new screen once
        /// there is none or the current one has reached Exited.
        /// </summary>
        private void ProcessScreenType()
        {
            if ((_screen != null) && (_screen.State != ScreenState.Exited))
            {
                return;
            }

            // Kept so the end of the method can tell by reference whether a new screen was built.
            var currentScreen = _screen;

            switch (_screenType)
            {
                case ScreenType.None:
                {
                    // Icon, launch and start-screen asset kinds become AssetCreationScreen, a
                    // level screenshot plays as a game, and no asset kind opens the normal start
                    // screen.
                    switch (_assetType.Kind)
                    {
                        case AssetType.AssetKind.Icon:
                            _screenType = ScreenType.AssetCreationScreen;
                            _screen = new IconImageScreen(_resourceProvider);
                            break;

                        case AssetType.AssetKind.Launch:
                            _screenType = ScreenType.AssetCreationScreen;
                            _screen = new LaunchImageScreen(_resourceProvider);
                            break;

                        case AssetType.AssetKind.ScreenshotLevel:
                            // Marked as Game, so when this board exits, the Game branch below
                            // picks what follows from its completion action.
                            _screenType = ScreenType.Game;
                            _screen = new ScreenshotBoard(_resourceProvider, _assetType.Level, _resourceProvider.LevelManager.LevelCount);
                            break;

                        case AssetType.AssetKind.ScreenshotStartScreen:
                            _screenType = ScreenType.AssetCreationScreen;
                            _screen = new ScreenshotStartScreen(_resourceProvider);
                            break;

                        case AssetType.AssetKind.None:
                            _screenType = ScreenType.StartScreen;
                            _screen = new StartScreen(_resourceProvider, _level, _showFinger);
                            break;
                    }
                    break;
                }
                case ScreenType.StartScreen:
                {
                    // Valid only because _screenType is set to StartScreen together with a
                    // StartScreen instance.
                    var startScreen = (StartScreen)_screen;

                    switch (startScreen.Action)
                    {
                        case StartScreen.StartScreenAction.Help:
                            _screenType = ScreenType.Tutorial;
                            _screen = new Tutorial(0, _resourceProvider);
                            break;

                        case StartScreen.StartScreenAction.Play:
                            _level = startScreen.Level;
                            // Stored in the settings, so the constructor loads this level on the
                            // next launch.
                            _resourceProvider.Settings.LevelNumber = _level.Number;
                            _screen = new Board(_resourceProvider, _level, 0.05f, _resourceProvider.LevelManager.LevelCount, Constants.HasMode(RunModes.TestLevels), _showFinger);
                            _screenType = ScreenType.Game;
                            break;

                        case StartScreen.StartScreenAction.None:
                            _screenType = ScreenType.StartScreen;
                            _screen = new StartScreen(_resourceProvider, _level, _showFinger);
                            break;
                    }

                    break;
                }
                case ScreenType.AssetCreationScreen:
                    // After an asset screen exits, no next screen is built: _screen stays the
                    // exited screen, and every later call comes back here and does nothing.
                    break;

                case ScreenType.Game:
                {
                    Board gameScreen = (Board)_screen;
                    var completionAction = gameScreen.CompletionAction;
                
                    // This was the last level, so send the player back to the list of levels
                    if ((completionAction != GameCompletionAction.Replay) && (gameScreen.Level.Number == _resourceProvider.LevelManager.LevelCount))
                    {
                        // For example, with 20 levels, finishing level 20 with NextLevel turns
                        // into Quit and leads to the start screen.
                        completionAction = GameCompletionAction.Quit;
                    }

                    var returnToStartScreen = true;

                    if ((completionAction == GameCompletionAction.Replay) || (completionAction == GameCompletionAction.NextLevel))
                    {
                        // Replay reloads the same level number from the level manager; NextLevel
                        // moves to the next level and stores its number in the settings.
                        if (gameScreen.CompletionAction == GameCompletionAction.Replay)
                        {
                            _level = _resourceProvider.LevelManager.GetLevel(_level.Number);
                        }
                        else
                        {
                            _level = _resourceProvider.LevelManager.GetNextLevel(_level);
                            _resourceProvider.Settings.LevelNumber = _level.Number;
                        }

                        var levelIsLocked = (_level.Status == Status.Locked);

                        // A locked level opens only if the accrued stars reach its requirement;
                        // with 30 required and 28 accrued it stays locked, returnToStartScreen
                        // stays true, and the start screen opens on that next level, since _level
                        // and the settings already point to it.
                        if (!levelIsLocked || (_resourceProvider.LevelManager.CalculateAccruedStars() >= _level.RequiredStars))
                        {
                            if (levelIsLocked)
                            {
                                // Unlocks the level first, so the board is built for a level that
                                // is no longer locked.
                                _resourceProvider.LevelManager.Unlock(_level);
                            }

                            _screen = new Board(_resourceProvider, _level, 0.05f, _resourceProvider.LevelManager.LevelCount, Constants.HasMode(RunModes.TestLevels), _showFinger);
                            _screenType = ScreenType.Game;
                            returnToStartScreen = false;
                        } // if (!levelIsLocked || (_resourceProvider.LevelManager.CalculateAccruedStars() >= _level.RequiredStars))
                    } // if ((completionAction == GameCompletionAction.Replay) || (completionAction == GameCompletionAction.NextLevel))

                    if (returnToStartScreen)
                    {
                        _screenType = ScreenType.StartScreen;
                        _screen = new StartScreen(_resourceProvider, _level, _showFinger);
                    } // if (returnToStartScreen)

                    break;
                }
                case ScreenType.Tutorial:
                    // Valid only because _screenType is set to Tutorial together with a Tutorial
                    // instance.
                    Tutorial tutorial = (Tutorial)_screen;
                    var action = tutorial.CompletionAction;

                    if ((action != GameCompletionAction.Replay) && (tutorial.TutorialNumber == Tutorial.TutorialCount - 1))
                    {
                        action = GameCompletionAction.Quit;
                    }

                    // Switches on the adjusted action, so after the final tutorial NextLevel
                    // returns to the start screen.
                    switch (action)
                    {
                        case GameCompletionAction.None:
                        case GameCompletionAction.Quit:
                            _screenType = ScreenType.StartScreen;
                            _screen = new StartScreen(_resourceProvider, _level, _showFinger);
                            break;

                        case GameCompletionAction.NextLevel:
                        case GameCompletionAction.Replay:
                            _screenType = ScreenType.Tutorial;
                            // Replay repeats the same tutorial number and NextLevel moves on by
                            // one.
                            _screen = new Tutorial((action == GameCompletionAction.Replay) ? tutorial.TutorialNumber : tutorial.TutorialNumber + 1, _resourceProvider);
                            break;
                    }
                    break;
            }

            // A new screen means the old one's completion is logged and the stats are reset for
            // the new one.
            if (_screen != currentScreen)
            {
                _resourceProvider.Logger.LogDebug(string.Format("Changed screen from {0} to {1}", (currentScreen == null) ? null : currentScreen.GetType().Name, _screen.GetType().Name), true);

                // The first screen has no predecessor, so no completion is logged for it.
                if (currentScreen != null)
                {
                    LogScreenChange(currentScreen);
                }
                
                ProcessScreenChange();
            }
        }


        /// <summary>
        /// The first call only records the time and returns. Later calls wait until the animation
        /// stats have a latest FPS, then send both FPS values to the screen on every call, but
        /// write a local log entry no more than once every 10 seconds.
        /// </summary>
        private void LogBenchmarkCheckpoint(int cycle)
        {
            if (_previousBenchmarkStatusTime == default (DateTime))
            {
                _previousBenchmarkStatusTime = DateTime.Now;
                return;
            }

            if (_animationStats.LatestFps == null)
            {
                return;
            }

            _screen.SetFps(_animationStats.LatestFps.Item2, _renderStats.LatestFps.Item2);

            if ((DateTime.Now - _previousBenchmarkStatusTime).TotalSeconds >= 10)
            {
                _previousBenchmarkStatusTime = DateTime.Now;

                try
                {
                    var elapsed = DateTime.Now - _benchmarkStart;
                    // Goes negative once a cycle overruns fifteen minutes. A custom TimeSpan
                    // format prints no sign, so the minus is added as a separate argument: an
                    // overrun of two seconds is written as -0:00:02.0.
                    var remaining = _BenchmarkCycleDuration - elapsed;

                    _resourceProvider.Logger.LogLocally(
                        "Benchmark", 
                        new Dictionary<string, string>
                        {
                            {"Timestamp", string.Format("{0:s}", DateTime.Now)},
                            {"Cycle", string.Format("{0:#,#}", cycle)},
                            {"Remaining", string.Format("{0}{1:h\\:mm\\:ss\\.f}", remaining < TimeSpan.Zero ? "-" : string.Empty, remaining)},
                            {"Elapsed", string.Format("{0:h\\:mm\\:ss\\.f}", elapsed)},
                            {"Animate", string.Format("{0:#,#.00}", _animationStats.LatestFps.Item2)},
                            {"Animate Average", string.Format("{0:#,#.00}", _animationStats.AverageFps)},
                            {"Render", string.Format("{0:#,#.00}", _renderStats.LatestFps.Item2)},
                            {"Render Average", string.Format("{0:#,#.00}", _renderStats.AverageFps)},
                        });
                } // try
                catch (FormatException)
                {
                    // Do nothing if the format string wrote too much out
                }
            } // if ((DateTime.Now - _previousBenchmarkStatusTime).TotalSeconds >= 10)
        }


        private void InitializeScreen()
        {
            _resourceProvider.Logger.LogDebug(typeof(ScreenManager).Name + ".InitializeScreen", true);

            // Starts as the default value, so a failed read below is treated as having no saved
            // game.
            var savedGame = new SavedGame();

            try
            {
                savedGame = _resourceProvider.SavedGameManager.GetSavedGame(); 
            } // try
            catch (Exception exception)
            {
                // A read failure is logged and does not stop startup.
                _resourceProvider.Logger.LogException(exception);
            } // catch (Exception exception)

            if (!savedGame.Equals(default(SavedGame)))
            {
                // Deleted before the board is built, so a later launch does not restore it again
                // unless SaveGame writes a new one.
                _resourceProvider.SavedGameManager.DeleteSavedGame();

                _level = _resourceProvider.LevelManager.GetLevel(savedGame.LevelNumber);
                _screen = new Board(_resourceProvider, _level, savedGame, 0.05f, _resourceProvider.LevelManager.LevelCount, true);
                _screenType = ScreenType.Game;
                ProcessScreenChange();
            }
            else
            {
                // With _screen still null, this only clears the stats. ProcessScreenType then
                // builds the first screen, and because that differs from null, ProcessScreenChange
                // runs again and logs the screen view.
                ProcessScreenChange();
                ProcessScreenType();
            }
        }

        private void ProcessScreenChange()
        {
            // Clearing here makes the stats cover only the screen that is now current.
            _animationStats.Clear();
            _renderStats.Clear();

            if (_screen != null)
            {
                // Each screen view is reported with the current skin setting.
                _resourceProvider.Logger.LogScreenView(_screen, _resourceProvider.Settings.Skin);
            } // if (_screen != null)
        }
        
        /// <summary>
        /// Called before ProcessScreenChange clears the stats, so the figures cover the whole
        /// previous screen. FPS figures are sent only for a Board whose goals were all achieved;
        /// any other screen's completion is logged with an empty dictionary.
        /// </summary>
        private void LogScreenChange(BoardScreen previousScreen)
        {
            _resourceProvider.Logger.LogDebug("Screen changed from " + previousScreen.GetType().Name + " to " + _screen.GetType().Name, true);
            _animationStats.StopTracking();
            _renderStats.StopTracking();
            Dictionary<string, string> stats = new Dictionary<string, string>();

            Board gameScreen = previousScreen as Board;

            if ((gameScreen != null) && gameScreen.AchievedAllGoals)
            {
                stats = new Dictionary<string, string>
                {
                    { "AnimationFpsAverage", string.Format("{0:0.00}", _animationStats.AverageFps) },
                    { "AnimationFpsFastest", string.Format("{0:0.00}", _animationStats.HighestFps) }, 
                    { "AnimationFpsSlowest", string.Format("{0:0.00}", _animationStats.LowestFps) }, 
                    { "RenderFpsAverage", string.Format("{0:0.00}", _renderStats.AverageFps) }, 
                    { "RenderFpsFastest", string.Format("{0:0.00}", _renderStats.HighestFps) }, 
                    { "RenderFpsSlowest", string.Format("{0:0.00}", _renderStats.LowestFps) },
                    { "NumberOfFrames", string.Format("{0}", _renderStats.Frames) },
                    { "ElapsedTime", string.Format("{0:hh\\:mm\\:ss}", _renderStats.Elapsed) }
                };
            } // if ((gameScreen != null) && gameScreen.AchievedAllGoals)

            _resourceProvider.Logger.LogScreenCompletion(previousScreen, _resourceProvider.Settings.Skin, stats);
        }
        
        public void RenderFrame()
        {
            // Benchmark mode wraps the same animate-and-render pass with cycle timing and logging.
            if (Constants.HasMode(RunModes.Benchmark))
            {
                DoBenchmark();
            } // if (Constants.HasMode(RunModes.Benchmark))
            else
            {
                AnimateAndRender();
            } // IF
        }
        
        
        
        private void AnimateAndRender()
        {
            AnimateNeededFrames();
            RenderOneFrame();
        }



        /// <summary>
        /// In normal play the step count follows real time at 60 steps per second, with a minimum
        /// of one. The fractional part is rounded up at random: 0.025 seconds gives 1.5, so one
        /// step, plus a second step half of the time. Asset capture, EveryFrame and NoGraphics use
        /// a fixed count instead.
        /// </summary>
        private void AnimateNeededFrames()
        {
            int frames;

            if ((_assetType.Kind == AssetType.AssetKind.None) && !Constants.HasMode(RunModes.EveryFrame) && !Constants.HasMode(RunModes.NoGraphics))
            {
                // Determine how many frames for fixed movement rate display we need to calculate based on elapsed time since the
                // start of the frame
                double framesNeeded = Math.Max(1, _animationStats.ElapsedSinceIncrement.TotalSeconds * 60d);

                frames = (int) framesNeeded;

                if (Constants.Random.NextDouble() < framesNeeded - frames)
                {
                    frames++;
                } // if (Constants.Random.NextDouble() < framesNeeded - frames)
            } // IF
            else
            {
                // NoGraphics uses the count tuned by DoBenchmark; every other case takes one step.
                frames = Constants.HasMode(RunModes.NoGraphics) ? _benchmarkNoGraphicsTicksNeeded : 1;
            } // IF

            for (int index = 0; index < frames; index++)
            {
                // Runs before every step, so a screen that exits partway through a batch is
                // replaced before the next Animate.
                ProcessScreenType();
                _screen.Animate();
            } // for (int index = 0; index < frames; index++)

            // The count can be zero or less only when DoBenchmark has lowered the NoGraphics count
            // that far; then neither the loop nor the stats update runs.
            if (frames > 0)
            {
                _animationStats.IncrementFrames(frames);
            } // if (frames > 0)            
        }
        
        
        
        private void RenderOneFrame()
        {
            if (!Constants.HasMode(RunModes.Benchmark))
            {
                // Sleeps whatever is left of a 1/60-second budget; 10 ms since the last render
                // gives 6.67, so it sleeps 6 ms.
                double delta = (1000d / 60d) - _renderStats.ElapsedSinceIncrement.TotalMilliseconds;

                if (delta > 0)
                {
                    _sleeper((int)delta);
                } // if (delta > 0)
            } // if (!Constants.HasMode(RunModes.Benchmark))

            _renderStats.IncrementFrames(1);
            // The screen is cleared before drawing, and Draw(false) renders to the screen rather
            // than to a texture.
            _resourceProvider.GraphicsManager.ClearScreen();
            _screen.Draw(false);
        }
        
        
        
        private void DoBenchmark()
        {
            var overallElapsed = DateTime.Now - _benchmarkStart;

            // The first call, with no start time set, opens a cycle; after fifteen minutes the
            // finished cycle is summarised, its stats are cleared, and a new cycle starts.
            if ((_benchmarkStart == default(DateTime)) || (overallElapsed >= _BenchmarkCycleDuration))
            {
                _benchmarkCycleCount++;

                if (_benchmarkStart != default(DateTime))
                {
                    // Output performance summary for the just completed benchmark run
                    _resourceProvider.Logger.LogLocally(
                        "Benchmark",
                        new Dictionary<string, string>
                        {
                            { "Timestamp", string.Format("{0:s}", DateTime.Now) },
                            { "Skin", _resourceProvider.Settings.Skin },
                            { "Elapsed", string.Format("{0:h\\:mm\\:ss\\.f}", overallElapsed) },
                            { "Animate Frames", string.Format("{0:#,#}", _animationStats.Frames) },
                            { "Animate Slowest", string.Format("{0:#,#.00}", _animationStats.LowestFps) },
                            { "Animate Average", string.Format("{0:#,#.00}", _animationStats.AverageFps) },
                            { "Animate Fastest", string.Format("{0:#,#.00}", _animationStats.HighestFps) }, 
                            { "Render Frames", string.Format("{0:#,#}", _renderStats.Frames) },
                            { "Render Slowest", string.Format("{0:#,#.00}", _renderStats.LowestFps) },
                            { "Render Average", string.Format("{0:#,#.00}", _renderStats.AverageFps) },
                            { "Render Fastest", string.Format("{0:#,#.00}", _renderStats.HighestFps) }
                        });
                    
                    // For each FPS bucket, output all of the FPS values
                    _resourceProvider.Logger.LogBenchmarkData("Animate FPS", string.Join(Environment.NewLine, _animationStats.FpsEntries.Select(c => string.Format("{0:0.00}", c.Item2))));
                    // Writes every recorded FPS value, one per line, so the full distribution of
                    // the cycle is kept, not just its extremes.
                    _resourceProvider.Logger.LogBenchmarkData("Render FPS", string.Join(Environment.NewLine, _renderStats.FpsEntries.Select(c => string.Format("{0:0.00}", c.Item2))));

                    // Reset for the next round
                    _animationStats.Clear();
                    _renderStats.Clear();
                }

                _benchmarkStart = DateTime.Now;
            }

            AnimateAndRender();

            LogBenchmarkCheckpoint(_benchmarkCycleCount);

            // Adds one NoGraphics step when the latest render rate is above 10 FPS and removes one
            // otherwise; it stays unchanged until a render rate exists.
            _benchmarkNoGraphicsTicksNeeded += (_renderStats.LatestFps == null) ? 0 : (_renderStats.LatestFps.Item2 > 10) ? 1 : -1;
        } // DoBenchmark()



        #endregion // Methods



        #region Type: ScreenType



        /// <summary>
        /// Which kind of screen is current; None only before the first screen is built.
        /// </summary>
        private enum ScreenType
        {
            None,
            StartScreen,
            AssetCreationScreen,
            Tutorial,
            Game
        } // ScreenType



        #endregion // Type: ScreenType
    }
}
