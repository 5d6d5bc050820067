/*
 * Opens SQLite connections to one database file in the app's personal documents folder; each call
 * returns a new connection to that same file.
 */
using System;
using SQLite;
using System.IO;
using Xamarin.Forms;
using LearningDiary.Droid;

[assembly: Dependency(typeof(SQLite_Droid))]

namespace LearningDiary.Droid
{
    public class SQLite_Droid : ISQLite
    {
        public SQLite_Droid()
        {
        }

        public SQLiteConnection GetConnection()
        {
            var filename = "ILDSQLite.db3";
            var path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);
            // DateTime columns are stored as ticks.
            return new SQLiteConnection(path, storeDateTimeAsTicks: true);
        }
    }
}
