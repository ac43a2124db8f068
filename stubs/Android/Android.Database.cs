// Stand-in for Mono.Android's Android.Database namespace: ICursor and a cursor over rows held in memory.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToNext();
        void Close();
        int GetColumnIndex(string columnName);
        bool IsNull(int columnIndex);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        byte[] GetBlob(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly IList<object[]> rows;
        private int position = -1;

        public MatrixCursor(string[] columnNames, IList<object[]> rows)
        {
            columns = columnNames;
            this.rows = rows;
        }

        public bool MoveToNext() => ++position < rows.Count;

        /// <summary>
        /// Close does nothing here, so the rows stay readable afterwards; an Android cursor can no
        /// longer be read once closed.
        /// </summary>
        public void Close()
        {
        }

        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        public bool IsNull(int columnIndex) => rows[position][columnIndex] == null;

        public string GetString(int columnIndex) => IsNull(columnIndex) ? null : Convert.ToString(rows[position][columnIndex], CultureInfo.InvariantCulture);

        public int GetInt(int columnIndex) => Convert.ToInt32(rows[position][columnIndex], CultureInfo.InvariantCulture);

        public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columnIndex], CultureInfo.InvariantCulture);

        public byte[] GetBlob(int columnIndex) => rows[position][columnIndex] as byte[];
    }
}
