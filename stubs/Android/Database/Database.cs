// Stand-in for Android.Database: a cursor over rows held in memory (MatrixCursor), read by column
// index at the row the cursor is moved to, as on Android.
namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        int Count { get; }

        int Position { get; }

        bool MoveToPosition(int position);

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columnNames;

        private readonly List<Java.Lang.Object[]> rows = new List<Java.Lang.Object[]>();

        public MatrixCursor(string[] columnNames)
        {
            this.columnNames = columnNames;
        }

        public int Count => this.rows.Count;

        public int Position { get; private set; } = -1;

        public void AddRow(Java.Lang.Object[] columnValues)
        {
            if (columnValues.Length != this.columnNames.Length)
            {
                throw new Java.Lang.IllegalArgumentException("columnNames.length = " + this.columnNames.Length + ", columnValues.length = " + columnValues.Length);
            }
            this.rows.Add(columnValues);
        }

        public bool MoveToPosition(int position)
        {
            this.Position = Math.Clamp(position, -1, this.rows.Count);
            return position >= 0 && position < this.rows.Count;
        }

        public int GetColumnIndex(string columnName) => Array.IndexOf(this.columnNames, columnName);

        /// <summary>
        /// Reading before the first row or past the last throws ArgumentOutOfRangeException here,
        /// where Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => this.rows[this.Position][columnIndex]?.ToString();
    }
}
