/*
 * Gives the download library a SQLite database in the file exoplayer-external.db at schema version
 * 1. OnCreate and OnUpgrade add nothing. The application context is used so the helper never keeps
 * a shorter-lived context alive.
 */
using Android.Content;
using Android.Database.Sqlite;
using Com.Google.Android.Exoplayer2.Database;

namespace PrileFen.App.Android.Common.Offline
{
    public class ExternalDatabaseProvider : SQLiteOpenHelper, IDatabaseProvider
    {
        public ExternalDatabaseProvider(Context context) : base(context.ApplicationContext, "exoplayer-external.db", null, 1)
        { }

        public override void OnCreate(SQLiteDatabase db)
        { }

        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
        { }
    }
}
