/*
 * Connects the host platform to the game's screens. The constructor bundles the supplied services
 * into a ResourceProvider and hands it to a ScreenManager, which then receives touch, pause,
 * resume and per-frame render calls. Pause sets a backgrounded flag that stops RenderFrame from
 * drawing until Resume clears it. Constructor arguments that implement IDisposable are collected
 * and disposed together when the view is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrovo.Infrastructure.IO;
using Dalrovo.MediaFramework.Audio;
using Dalrovo.MediaFramework.Device;
using Dalrovo.MediaFramework.Graphics;
using Dalrovo.Zoing.Levels;
using Dalrovo.Zoing.MediaTools;
using Dalrovo.Zoing.Screens;

namespace Dalrovo.Zoing
{
	public class View : IDisposable
	{
		private readonly ScreenManager _screenManager;
		private readonly List<IDisposable> _disposables = new List<IDisposable>();
		private bool _disposed;
		private bool _isBackgrounded;

		public View(int width, int height, ZoingLogger logger, FileManager fileManager, Settings settings,
			Action<string> urlOpener, Action<int> sleeper, Func<Orientation> orientationProvider, AdManager adManager,
			AudioManager audioManager, Func<DefinedSample, AudioSample> sampleProvider, GraphicsManager graphicsManager,
			LevelManager levelManager, AssetType assetType, Action<Image> imageSaver,
			Action<ShareInfo> achievementSharer)
		{
			logger.LogDebug($"new {typeof(View).Name}", true);
			// Only arguments that implement IDisposable are kept, and they are disposed in the
			// order listed here.
			KeepTrackOfDisposables(logger, fileManager, settings, urlOpener, sleeper, orientationProvider, adManager,
				audioManager, graphicsManager, levelManager);
			// The lambda captures this size, so the provider reports the construction-time
			// dimensions.
			Size size = new Size(width, height);
			ResourceProvider = new ResourceProvider(fileManager, settings, logger, graphicsManager, audioManager,
				sampleProvider, () => size, orientationProvider, Constants.HasMode(RunModes.NoAds) ? AdManager.NoAds : adManager, levelManager,
				urlOpener, imageSaver, achievementSharer);
			_screenManager = new ScreenManager(ResourceProvider, sleeper, assetType, Constants.HasMode(RunModes.ShowFinger));
		}

		public ResourceProvider ResourceProvider { get; }

		private void KeepTrackOfDisposables(params object[] disposables)
		{
			_disposables.AddRange(disposables.OfType<IDisposable>());
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// The finalizer passes false, so tracked objects are left alone then because they
				// may already be finalized.
				if (disposing) DisposeDisposables();

				_disposed = true;
			}
		}

		private void DisposeDisposables()
		{
			foreach (IDisposable disposable in _disposables)
			{
				disposable.Dispose();
			}
		}

		~View()
		{
			Dispose(false);
		}

		public void HandleTouch(Point start, Point finish, bool finished)
		{
			_screenManager.HandleTouch(start, finish, finished);
		}

		public void Pause()
		{
			_isBackgrounded = true;

			// The flag is set before pausing and saving, so RenderFrame stops drawing first.
			_screenManager.PauseScreen();
			_screenManager.SaveGame();
		}

		public void Resume()
		{
			_screenManager.ResumeScreen();
			// The flag is cleared only after the screen has resumed, so drawing restarts on a
			// resumed screen.
			_isBackgrounded = false;
		}

		public void ReduceMemoryUsage()
		{
			// Passing false reads the heap size without collecting, while true forces a full
			// collection first; the three figures show the effect of GC and then of the graphics
			// reduction.
			string memBefore = GC.GetTotalMemory(false).ToString();
			string memAfterGC = GC.GetTotalMemory(true).ToString();
			ResourceProvider.GraphicsManager.ReduceMemoryUsage();

			string memAfterReduce = GC.GetTotalMemory(true).ToString();

			ResourceProvider.Logger.LogEvent("MemoryPressure", new Dictionary<string, string>
			{
				{ "Memory Before", memBefore },
				{ "Memory After GC", memAfterGC },
				{ "Memory After Reduce", memAfterReduce }
			});
		}

		public void RenderFrame(Action preRender, Action postRender)
		{
			// The preRender and postRender hooks are skipped as well while backgrounded.
			if (_isBackgrounded) return;

			preRender();
			_screenManager.RenderFrame();
			postRender();
		}
	}
}
