/*
 * Shows the game's levels as a vertical list of rows that can be scrolled and wraps around, with a
 * number, a board preview and either a lock with star cost or a score with stars in each row. The
 * constructor loads every level from the level manager and applies the filter. GetLevelTouched
 * turns a drag into a scroll offset and, on release, into a fling speed. Each DoTickLogic slows
 * the fling, rebuilds or reuses rows from the filtered list and moves them into place, and
 * DoRender draws them under two fade strips. All of these share _scrolledRows, which is measured
 * in rows of 6 grid units.
 */
namespace Dalrovo.Zoing.UI
{
    using Dalrovo.MediaFramework;
    using Dalrovo.MediaFramework.Graphics;
    using Dalrovo.Zoing.GameUI;
    using Dalrovo.Zoing.Levels;
    using Dalrovo.Zoing.MediaTools;
    using Dalrovo.Zoing.Screens;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Positions and sizes are in grid units, and _pixelsPerGrid converts them to pixels when
    /// textures are sized or touch speed is measured.
    /// </summary>
    public class LevelSelector : ControllableWidget
    {
        private readonly IGraphicElement _fadeTop;

        private readonly IGraphicElement _fadeBottom;

        private readonly Action<AnimationElement, Rectangle> _renderer;

        private readonly ResourceProvider _resourceProvider;

        private readonly float _pixelsPerGrid;

        private readonly Rectangle _innerBounds;

        private readonly Action _resetGraphics;

        private readonly int _rowCount;

        private readonly Point _firstRowOrigin;

        private readonly Level _startingTopLevel;

        private readonly List<Level> _levels;

        /// <summary>
        /// Fling speed in rows per second, set when a drag is released and reduced by
        /// UpdateDeceleration; zero means the list is at rest.
        /// </summary>
        private float _scrollRowsPerSecond;

        /// <summary>
        /// Scroll offset in rows. The rounded value picks the top level in _filteredLevels, and the
        /// fraction shifts the rows within a row height.
        /// </summary>
        private float _scrolledRows;

        /// <summary>
        /// Value of _scrolledRows when the current drag began, so each drag update sets the offset
        /// from that base instead of adding to it.
        /// </summary>
        private float _scrollBaseDistance;

        private Stopwatch _touchTimer;

        /// <summary>
        /// Exists only during a drag and holds at most the last five finish points with their
        /// elapsed milliseconds.
        /// </summary>
        private LinkedList<Tuple<Point, float>> _recentTouches;

        /// <summary>
        /// Rows in top-to-bottom order; kept between rebuilds so rows already built, with their
        /// previews, can be reused.
        /// </summary>
        private LinkedList<LevelRow> _visibleRows;

        private List<Level> _filteredLevels;

        public LevelSelector(Action<AnimationElement, Rectangle> renderer, Func<Direction> directionProvider, ResourceProvider resourceProvider, Rectangle bounds, float pixelsPerGrid,
            Action resetGraphics, Level startingTopLevel, LevelFilter filter)
            : base(element => renderer(element, default(Rectangle)), bounds, directionProvider, true)
        {
            resourceProvider.Logger.LogDebug("new " + typeof(LevelSelector).Name, true);
            this._renderer = renderer;
            this._resourceProvider = resourceProvider;
            this._resetGraphics = resetGraphics;
            this._startingTopLevel = startingTopLevel;
            this._pixelsPerGrid = pixelsPerGrid;

            // Level numbers run from 1 to LevelCount, so _levels holds every level in number
            // order.
            this._levels = (from c in Enumerable.Range(1, this._resourceProvider.LevelManager.LevelCount)
                           select this._resourceProvider.LevelManager.GetLevel(c))
                          .ToList();
            this._visibleRows = new LinkedList<LevelRow>();

            // Must run after _visibleRows is created, because SetFilter filters that list, and
            // after _startingTopLevel is set, because it uses it to pick the scroll position.
            this.SetFilter(filter);

            // A 2 pixel margin expressed in grid units; at 20 pixels per grid this is 0.1 units.
            var boundPadding = 2f / pixelsPerGrid;
            this._innerBounds = new Rectangle(bounds.Size - new Size(boundPadding, boundPadding), bounds.Center);

            this._fadeTop = resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Fade);
            this._fadeTop.AdjustColor(Constants.ColorAreaBackground);
            this._fadeTop.ScaleBy(new Size(this._innerBounds.Width, 2));
            // The top strip is 2 units tall, so centring it 1 unit below the inner top puts it
            // flush with that edge.
            this._fadeTop.Position = new Point(this._innerBounds.Center.X, this._innerBounds.Top + 1f);

            this._fadeBottom = resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Fade);
            this._fadeBottom.AdjustColor(Constants.ColorAreaBackground);
            // Rotating the bottom strip by pi turns its gradient to face the other way.
            this._fadeBottom.RotateTo((float)Math.PI);
            this._fadeBottom.ScaleBy(new Size(this._innerBounds.Width, 2));
            this._fadeBottom.Position = new Point(this._innerBounds.Center.X, this._innerBounds.Bottom - 1f + 1f / this._pixelsPerGrid);

            // For an inner height of 30 units this gives 5 full rows plus 2, which leaves room for
            // partly visible rows at both edges.
            this._rowCount = (int)(this._innerBounds.Height / 6f) + 2; // add 2 for staggering effect
            // The first row slot starts one row height above the inner top, moved down 2 units, so
            // a row scrolled partly out can still fill the top edge.
            this._firstRowOrigin = new Point(this._innerBounds.Left, this._innerBounds.Top + 2f - 6f);
        }

        /// <summary>
        /// Called with the start and current point of a touch. While the touch began inside the
        /// list it drags the scroll, and it returns a level only for a finished tap on a visible
        /// row; otherwise it returns null.
        /// </summary>
        public Level GetLevelTouched(Point start, Point finish, bool finished)
        {
            var tap = BoardScreen.IsTap(start, finish);

            if (start.IsWithinBounds(this._innerBounds))
            {
                // The first call of a drag starts the timer, stops any fling and records the base
                // offset.
                if (this._recentTouches == null)
                {
                    this._recentTouches = new LinkedList<Tuple<Point, float>>();
                    this._touchTimer = new Stopwatch();
                    this._touchTimer.Start();
                    this._scrollRowsPerSecond = 0;
                    this._scrollBaseDistance = this._scrolledRows;
                }

                this._recentTouches.AddLast(new Tuple<Point, float>(finish, this._touchTimer.ElapsedMilliseconds));
                if (this._recentTouches.Count > 5)
                {
                    this._recentTouches.RemoveFirst();
                }

                if (finished)
                {
                    // Distance from the oldest kept sample to the release point, positive when the
                    // finger moved up. Example: 12 units in 200 ms at 10 pixels per grid gives 600
                    // pixels per second, which is 10 rows per second.
                    var distance = this._recentTouches.First.Value.Item1.Y - finish.Y;
                    var elapsedMilliseconds = this._touchTimer.ElapsedMilliseconds - this._recentTouches.First.Value.Item2;
                    if (elapsedMilliseconds > 0)
                    {
                        var pixelsPerSecond = distance * this._pixelsPerGrid / elapsedMilliseconds * 1000f;
                        this._scrollRowsPerSecond = pixelsPerSecond / (6 * this._pixelsPerGrid);
                    }
                    // Clearing the samples makes the next touch start a new drag with a new base.
                    this._recentTouches = null;
                }

                // Dragging up by 12 units adds 2 rows to the base offset.
                this._scrolledRows = this._scrollBaseDistance + ((start.Y - finish.Y) / 6f);
            }

            // A tap stops any fling, and the hit test uses the rows' current bounds.
            if (tap && finished)
            {
                this._scrollRowsPerSecond = 0;
                var row = this._visibleRows.FirstOrDefault(r => finish.IsWithinBounds(r.Bounds));
                return row == null ? null : row.Level;
            }

            return null;
        }

        /// <summary>
        /// Returns the lock position of the level's visible row, or Point.Zero when the level has
        /// no visible row.
        /// </summary>
        public Point GetLevelPosition(Level level)
        {
            var row = this._visibleRows.FirstOrDefault(r => r.Level == level);
            return row == null ? Point.Zero : row.Lock.Position;
        }

        /// <summary>
        /// Starts fading the star cost of the level's row to zero over the given frames; does
        /// nothing if that row is not visible.
        /// </summary>
        public void BeginUnlockLevel(Level level, int frames)
        {
            var row = this._visibleRows.FirstOrDefault(r => r.Level == level);
            if (row != null)
            {
                row.Cost.Alpha.BeginAnimation(0, frames);
            }
        }

        /// <summary>
        /// Meant to be called each frame after BeginUnlockLevel. It tints the lock with the cost's
        /// current alpha so both fade together, and it returns true once the fade is done and false
        /// while the level has no visible row.
        /// </summary>
        public bool UnlockLevelCompleted(Level level)
        {
            var row = this._visibleRows.FirstOrDefault(r => r.Level == level);
            if (row == null)
            {
                return false;
            }

            row.Lock.AdjustColor(Constants.ColorLockIcon * new Color(1, 1, 1, row.Cost.Alpha.Value));
            return row.Cost.Alpha.PercentAnimated == 1;
        }

        /// <summary>
        /// Draws a board for the level through a resource provider sized to the preview texture.
        /// Animating until the board reaches ScreenState.Main means the preview shows the board
        /// after its opening animation.
        /// </summary>
        private static void RenderBoardForPreview(Level level, ResourceProvider resourceProvider, int width, int height)
        {
            var newResourceProvider = new ResourceProvider(resourceProvider, width, height);
            newResourceProvider.GraphicsManager.ClearScreen();

            var board = new Board(newResourceProvider, level, 0f, 0, true, false);
            while (board.State != ScreenState.Main)
            {
                board.Animate();
            }

            board.Draw(true);
        }

        /// <summary>
        /// Runs once per tick and treats a tick as 1/60 s. Above 1 row per second the speed drops
        /// 5% a tick, so 10 becomes 9.5 and the offset advances about 0.16 rows. Slower motion
        /// eases toward the nearest whole row by 10% of the gap each tick, then snaps and stops
        /// once within 0.1 rows.
        /// </summary>
        private void UpdateDeceleration()
        {
            if (Math.Abs(this._scrollRowsPerSecond) > 1f)
            {
                this._scrollRowsPerSecond *= 0.95f;
                this._scrolledRows += this._scrollRowsPerSecond / 60f;
            }
            else if (this._scrollRowsPerSecond != 0)
            {
                var offsetToNearestRow = (float)Math.Round(this._scrolledRows) - this._scrolledRows;
                if (Math.Abs(offsetToNearestRow) < 0.100000024f)
                {
                    this._scrolledRows = (float)Math.Round(this._scrolledRows);
                    this._scrollRowsPerSecond = 0;
                }
                else
                {
                    this._scrolledRows += offsetToNearestRow * 0.100000024f;
                }
            }

            // A negative offset is wrapped by one list length. Larger values are left as they are,
            // because GetBoundedLevelIndex wraps the indices.
            this._scrolledRows = this._scrolledRows < 0 ? this._scrolledRows + this._filteredLevels.Count : this._scrolledRows;
        }

        protected override void DoTickLogic()
        {
            this.UpdateDeceleration();

            float rowTop;

            // A list that fits without scrolling is laid out from one row below the first slot,
            // with no fractional shift.
            if (this._filteredLevels.Count <= this._rowCount - 2)
            {
                rowTop = this._firstRowOrigin.Y + 6;
            }
            else
            {
                // The fraction is mapped into the range -0.5 to 0.5. For 3.7 it becomes -0.3,
                // which moves the rows 1.8 units down, matching the top index that UpdateLevelRows
                // rounds up to 4.
                var remainder = this._scrolledRows % 1;
                remainder -= remainder < 0.5f ? 0 : 1;

                rowTop = this._firstRowOrigin.Y - (remainder * 6);
            }

            // Rows are rebuilt before they are positioned, so new rows are placed on the same
            // tick.
            this.UpdateLevelRows();

            foreach (var row in this._visibleRows)
            {
                this.AnimateRow(row, rowTop);
                rowTop += 6;
            }
        }

        /// <summary>
        /// Moves every part of the row by the gap between its current top and the target top, then
        /// ticks its parts. Locked rows also turn their lock to the widget's rotation.
        /// </summary>
        private void AnimateRow(LevelRow row, float rowTop)
        {
            var rowOffset = new Point(0, rowTop - row.Bounds.Top);
            if (rowOffset.Y != 0)
            {
                row.Bounds += rowOffset;
                row.NumberText.Bounds.SetValue(row.NumberText.Bounds.Value + rowOffset);

                if (row.Preview != null)
                {
                    row.Preview.Position += rowOffset;
                }

                if (row.Lock != null)
                {
                    row.Lock.Position += rowOffset;
                    row.Cost.Bounds.SetValue(row.Cost.Bounds.Value + rowOffset);
                }
                else
                {
                    row.Score.Bounds.SetValue(row.Score.Bounds.Value + rowOffset);
                    row.Stars.Bounds.SetValue(row.Stars.Bounds.Value + rowOffset);
                }
            }

            row.NumberText.Tick();
            row.Preview?.Animate();

            if (row.Lock != null)
            {
                row.Lock.RotateTo(this.Rotation.Value);
                row.Lock.Animate();
                row.Cost.Tick();
            }
            else
            {
                row.Score.Tick();
                row.Stars.Tick();
            }
        }

        protected override void DoRender()
        {
            // The fades are drawn after the rows so they cover rows at the top and bottom edges.
            this._fadeTop.Animate(this.TicksSinceLastRender);
            this._fadeBottom.Animate(this.TicksSinceLastRender);

            bool previewCreated = false;
            foreach (var row in this._visibleRows)
            {
                // At most one preview is rendered per frame, which spreads the cost of rendering
                // boards off-screen. The flag is set once a preview has been made.
                if (row.Preview == null && !previewCreated)
                {
                    this.SetLevelRowPreview(row);
                    previewCreated = true;
                }

                this.RenderRow(row);
            }

            this._fadeTop.Render(this.Renderer);
            this._fadeBottom.Render(this.Renderer);
        }

        /// <summary>
        /// Rebuilds the filtered list and keeps only the visible rows whose level passed, so
        /// UpdateLevelRows can reuse them. It then moves the scroll to the starting level.
        /// </summary>
        public void SetFilter(LevelFilter filter)
        {
            this._filteredLevels = (from c in this._levels where filter.EqualsStatus(c.Status) select c).ToList();
            this._visibleRows = new LinkedList<LevelRow>(this._visibleRows.Where(c => this._filteredLevels.Contains(c.Level)));

            this._scrolledRows = this._filteredLevels.Count - 1;
            // The scroll position is set to the starting level's index, or to the last level
            // before it when the level was filtered out; it stays at the last index when every
            // level is before it. Index 0 is skipped, so a start there gives 0 through index 1.
            for (var i = 1; i < this._filteredLevels.Count; i++)
            {
                if (this._filteredLevels[i] == this._startingTopLevel)
                {
                    this._scrolledRows = i;
                    break;
                }

                if (this._filteredLevels[i].Number > this._startingTopLevel.Number)
                {
                    this._scrolledRows = i - 1;
                    break;
                }
            }

            // For a starting level at index 4 this leaves 3.
            this._scrolledRows--; // a level above the starting one will be the actual first visible.
        }

        /// <summary>
        /// Makes _visibleRows hold _rowCount consecutive filtered levels, wrapping past the end,
        /// from the rounded scroll offset: 3.2 gives 3 and 3.7 gives 4.
        /// </summary>
        private void UpdateLevelRows()
        {
            if (this._filteredLevels.Count == 0)
            {
                this._visibleRows.Clear();
                return;
            }

            var smallListAndNoStagger = this._filteredLevels.Count <= this._rowCount - 2;
            var startingVisibleIndex = smallListAndNoStagger ? 0 : (int)this._scrolledRows + (this._scrolledRows % 1 < 0.5f ? 0 : 1);

            var topVisibleLevel = this._filteredLevels[this.GetBoundedLevelIndex(startingVisibleIndex)];
            // Rows are rebuilt only when their count differs or the top level changed; otherwise
            // they are only moved.
            if (this._visibleRows.Count != this._rowCount || topVisibleLevel != this._visibleRows.First.Value.Level)
            {
                // need to update all rows due to change in level or list size change
                var rowArea = new Rectangle(this._innerBounds.Origin, new Size(this._innerBounds.Width, 6f));

                // Old rows are copied before clearing so they can be reused by level.
                var oldVisibleRows = this._visibleRows.ToArray();
                this._visibleRows.Clear();

                for (var i = startingVisibleIndex; i < startingVisibleIndex + this._rowCount; i++)
                {
                    var level = this._filteredLevels[this.GetBoundedLevelIndex(i)];
                    
                    // Wrapping back to the first level stops the loop, so a short list shows each
                    // level once. Its count then stays below _rowCount and a rebuild runs each
                    // tick, reusing the existing rows.
                    if (level == this._visibleRows.First?.Value?.Level)
                    {
                        break;
                    }

                    var existingRow = oldVisibleRows.FirstOrDefault(row => row.Level == level);
                    if (existingRow == null)
                    {
                        this._visibleRows.AddLast(this.GetLevelRow(level, rowArea));
                    }
                    else
                    {
                        this._visibleRows.AddLast(existingRow);
                    }
                }
            }
        }

        /// <summary>
        /// A modulo that is never negative: with 10 levels, -3 becomes 7 and 23 becomes 3. Only
        /// UpdateLevelRows calls it, and that method returns early on an empty list.
        /// </summary>
        private int GetBoundedLevelIndex(int index)
        {
            index %= this._filteredLevels.Count;
            index += this._filteredLevels.Count;
            index %= this._filteredLevels.Count;
            return index;
        }

        /// <summary>
        /// The preview is skipped until DoRender has created it.
        /// </summary>
        private void RenderRow(LevelRow row)
        {
            row.Preview?.Render(element => this._renderer(element, this._innerBounds));

            row.NumberText.Render();
            if (row.Lock != null)
            {
                row.Lock.Render(element => this._renderer(element, this._innerBounds));
                row.Cost.Render();
            }
            else
            {
                row.Score.Render();
                row.Stars.Render();
            }
        }

        /// <summary>
        /// Builds a row at 90% of the row height, centred in the area. It is split into number,
        /// preview and status columns, and the status column is split into two parts.
        /// </summary>
        private LevelRow GetLevelRow(Level level, Rectangle rowArea)
        {
            var row = new LevelRow();
            row.Level = level;
            row.Bounds = new Rectangle(new Size(rowArea.Width, rowArea.Height * 0.9f), rowArea.Center);

            var labelAreas = this.GetRowBoundsSplit(row.Bounds);

            var statusBounds = labelAreas[2];
            var statusSplitBounds = statusBounds.Split(true, 0, 1f, 1f);

            row.NumberText = new TextString(
                element => this._renderer(element, this._innerBounds),
                this._resourceProvider.TextureFactory.GetCharacter,
                labelAreas[0],
                Constants.ColorText,
                this.GetDownDirection,
                TextString.RotationMethod.IndividualLetters);
            row.NumberText.Text = level.Number.ToString();

            switch (level.Status)
            {
                case Status.Locked:
                    row.Lock = this._resourceProvider.TextureFactory.GetGraphicElement(DefinedTexture.Lock);
                    row.Lock.AdjustColor(Constants.ColorLockIcon);
                    // The lock is scaled to the smaller side of its part so it fits both ways.
                    row.Lock.ScaleBy(Math.Min(statusSplitBounds[0].Width, statusSplitBounds[0].Height));
                    row.Lock.Position = statusSplitBounds[0].Center;

                    row.Cost = new StarCounter(
                        element => this._renderer(element, this._innerBounds),
                        this.GetDownDirection,
                        this._resourceProvider,
                        statusSplitBounds[1],
                        level.RequiredStars);
                    break;

                default:
                    row.Score = new TextString(
                        element => this._renderer(element, this._innerBounds),
                        this._resourceProvider.TextureFactory.GetCharacter,
                        statusSplitBounds[0],
                        Constants.ColorText,
                        this.GetDownDirection,
                        TextString.RotationMethod.IndividualLetters);

                    string scoreString;
                    ScoreSummary.GetScoreString(level.Score, out scoreString, level.Score, out scoreString);
                    // Levels not yet played show an empty score.
                    row.Score.Text = level.Status == Status.NotYetPlayed ? string.Empty : scoreString;

                    row.Stars = new Stars(element => this._renderer(element, this._innerBounds), statusSplitBounds[1], this.GetDownDirection, this._resourceProvider.TextureFactory.GetGraphicElement);
                    row.Stars.Status = level.Status;
                    break;
            }

            return row;
        }

        /// <summary>
        /// Renders the level's board into a texture sized in pixels from the middle column. A 9 by
        /// 5.4 unit column at 10 pixels per grid gives 90 by 54 pixels, and scaling by
        /// 1/_pixelsPerGrid brings the texture back to grid units.
        /// </summary>
        private void SetLevelRowPreview(LevelRow row)
        {
            var boardArea = this.GetRowBoundsSplit(row.Bounds)[1];
            var level = row.Level;
            var height = (int)(boardArea.Height * this._pixelsPerGrid);
            var width = (int)(boardArea.Width * this._pixelsPerGrid);

            row.Preview = this._resourceProvider.TextureFactory.RenderToTexture(
                "Board Preview " + level.Number,
                () => RenderBoardForPreview(level, this._resourceProvider, width, height),
                this._resetGraphics,
                width,
                height);

            row.Preview.Position = boardArea.Center;
            row.Preview.ScaleBy(1 / this._pixelsPerGrid);
            row.Preview.SaveState();
        }

        /// <summary>
        /// Shared by GetLevelRow and SetLevelRowPreview, so the preview fills the same 45% column
        /// that the row leaves for it.
        /// </summary>
        private IList<Rectangle> GetRowBoundsSplit(Rectangle bounds)
        {
            return bounds.Split(false, 0, 15f, 45f, 40f);
        }

        /// <summary>
        /// Lock and Cost are set only for locked levels, and Score and Stars only for the rest.
        /// Preview stays null until its first render.
        /// </summary>
        private class LevelRow
        {
            public Level Level;

            public IGraphicElement Preview;

            public TextString NumberText;

            public TextString Score;

            public Stars Stars;

            public IGraphicElement Lock;

            public StarCounter Cost;

            public Rectangle Bounds;
        }
    }
}
