using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BELRIRA.Core;
using BELRIRA.Core.Utilities;

namespace BELRIRA.Legacy.Systems.News
{
    internal class NewsItem
    {
        private const string NewsItemIdentifier = "#newsitem=";
        private const string PathToNewsFile = @"https://news.example/news-for-client.php";
        private static readonly char[] Separators = { '\n', '\r' };

        public readonly string Path;
        public readonly string HeadLine;
        public readonly string Date;
        public readonly string PosterName;
        public readonly string[] Text;
        /// <summary>
        /// Requests the news file and parses it providing the callback with the parsed news entries from the file. 
        /// </summary>
        /// <param name="onNewsRetrieved">A callback that accepts the parsed NewsItem[] entries from the news file.</param>
        internal static void RequestNews(Action<NewsItem[]> onNewsRetrieved)
        {
            Task.Factory.StartNew(() =>
            {
                string file;
                DownloadUtility.TryDownloadString(Settings.PatchSite == null ? PathToNewsFile : Settings.PatchSite + "/news-for-client.php", false, out file);
                if (string.IsNullOrEmpty(file))
                    return;

                try
                {
                    NewsItem[] parsedNewsItems = ParseNewsFile(file);

                    if (onNewsRetrieved != null)
                        onNewsRetrieved(parsedNewsItems);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(string.Format("Failure parsing news item.\n{0}", e));
                }
            });
        }
        
        /// <summary>
        /// Parses the news file to return an array of all news items.
        /// </summary>
        /// <param name="newsFile">Retrieved news file string</param>
        /// <returns>An array of the news items</returns>
        private static NewsItem[] ParseNewsFile(string newsFile)
        {
            List<NewsItem> newsItems = new List<NewsItem>();

            if (string.IsNullOrEmpty(newsFile))
                return null;

            string[] lines = newsFile.Split(Separators, StringSplitOptions.RemoveEmptyEntries);

            for (int a = 0; a < lines.Length; a++)
            {
                if (lines[a].StartsWith(NewsItemIdentifier))
                {
                    string path = lines[a].Substring(NewsItemIdentifier.Length);
                    string headline = lines[a + 1];
                    string date = lines[a + 2];
                    string posterName = lines[a + 3];

                    // The poor man's way of going through all the lines till you find a new item, or the very end of the file.
                    for (int b = a + 4; b <= lines.Length; b++)
                    {
                        // It's the end of the file, OR the next line, being checked, is a new item (meaning finish off this new item)
                        if (b >= lines.Length || lines[b].StartsWith(NewsItemIdentifier))
                        {
                            newsItems.Add(new NewsItem(path,
                                    headline,
                                    date,
                                    posterName,
                                    lines,
                                    a + 4,
                                    b - 1));
                            a = b - 1;
                            break;
                        }
                    }
                }
            }
            return newsItems.ToArray();
        }

        private NewsItem(string path, string headline, string date, string posterName, string[] text, int firstTextLine, int lastTextLine)
        {
            Path = path;
            HeadLine = headline;
            Date = date;
            PosterName = posterName;
            Text = RangeSubset(text, firstTextLine, lastTextLine - firstTextLine + 1);
        }

        private static string[] RangeSubset(string[] array, int startIndex, int length)
        {
            string[] subset = new string[length];
            Array.Copy(array, startIndex, subset, 0, length);
            return subset;
        }
    }

}
