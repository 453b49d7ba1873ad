/*
 * Parses tab-separated localisation text into a row array and an ID lookup, both held in static
 * fields. The first line is treated as a header and skipped, as are blank lines. Each remaining
 * row is split on tabs, and its first four columns are read as ID, English, Simplified Chinese and
 * Traditional Chinese.
 */
using System.Collections.Generic;
using UnityEngine;

public class Loc_StringsStats
{

    public static Loc_StringsStat[] stats;
    public static Dictionary<string, Loc_StringsStat> statsById;

    public static void ReadFromString(string a_string)
    {

        List<Loc_StringsStat> newStats = new List<Loc_StringsStat>();
        statsById = new Dictionary<string, Loc_StringsStat>();

        string[] lines = a_string.Replace("\r\n", "\n").Split("\n"[0]);

        for (int i = 1; i < lines.Length; i++)
        {

            string line = lines[i];
            if (string.IsNullOrEmpty(line.Trim()))
                continue;

            Loc_StringsStat newStat = new Loc_StringsStat(line.Split("\t"[0]));

            newStats.Add(newStat);
            // A repeated ID makes Dictionary.Add throw ArgumentException; a row with fewer than
            // four columns throws in the constructor first.
            statsById.Add(newStat.iD, newStat);
        }

        stats = newStats.ToArray();
    }


    public class Loc_StringsStat
    {
        enum CSVColumns
        {
            ID = 0,
            ENGLISH,
            SIMPLIFIED_CHINESE,
            TRADITIONAL_CHINESE
        }

        public string iD;
        public string eNGLISH;
        public string sIMPLIFIED_CHINESE;
        public string tRADITIONAL_CHINESE;

        public Loc_StringsStat(string[] a_data)
        {
            iD = a_data[(int)CSVColumns.ID];
            eNGLISH = a_data[(int)CSVColumns.ENGLISH];
            sIMPLIFIED_CHINESE = a_data[(int)CSVColumns.SIMPLIFIED_CHINESE];
            tRADITIONAL_CHINESE = a_data[(int)CSVColumns.TRADITIONAL_CHINESE];
        }
    }
}
