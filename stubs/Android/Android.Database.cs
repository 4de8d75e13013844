// Stand-in for Mono.Android's Android.Database: a cursor over rows held in memory.
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool IsAfterLast { get; }
        int GetColumnIndexOrThrow(string columnName);
        long GetLong(int columnIndex);
        bool MoveToFirst();
        bool MoveToNext();
    }

    public class MatrixCursor : ICursor
    {
        private readonly string[] _columnNames;
        private readonly List<object[]> _rows = new List<object[]>();
        private int _position = -1;

        public MatrixCursor(string[] columnNames)
        {
            _columnNames = columnNames;
        }

        public void AddRow(object[] columnValues)
        {
            _rows.Add(columnValues);
        }

        public bool IsAfterLast => _rows.Count == 0 || _position >= _rows.Count;

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = Array.IndexOf(_columnNames, columnName);
            if (index < 0)
            {
                throw new ArgumentException("column '" + columnName + "' does not exist");
            }
            return index;
        }

        /// <summary>
        /// Called before MoveToFirst or past the last row, this throws ArgumentOutOfRangeException,
        /// where Android's cursor throws CursorIndexOutOfBoundsException.
        /// </summary>
        public long GetLong(int columnIndex)
        {
            return Convert.ToInt64(_rows[_position][columnIndex]);
        }

        public bool MoveToFirst()
        {
            _position = 0;
            return _rows.Count > 0;
        }

        public bool MoveToNext()
        {
            _position++;
            return _position < _rows.Count;
        }

        public void Dispose()
        {
        }
    }
}
