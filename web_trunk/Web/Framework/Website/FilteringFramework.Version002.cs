/*
 * Word filtering helpers. IsFiltered002 reports whether the text contains any entry of
 * ClientFilteredWords as a case-insensitive substring. FilterString002 splits the text on single
 * spaces, checks each word with IsFiltered, and rebuilds the text with hash marks in place of
 * flagged words.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Website
{
    public partial class FilteringFramework
    {
        private static bool IsFiltered002(string Text, string? Password = null)
        {
            foreach (var Possible in ClientFilteredWords)
            {
                // This is a substring match, so an entry inside a longer word also flags it.
                if (Text.ToLower().Contains(Possible.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        private static async Task<bool> IsTaken002(string username)
        {
            return false;
        }

        private static string FilterString002(string Text)
        {
            // Splitting on one space keeps empty entries, so double spaces come through unchanged
            // as empty words.
            string[] Words = Text.Split(" ");
            string FilteredText = "";
            int i = 0;
            foreach (var word in Words)
            {
                if (IsFiltered(word))
                {
                    // A flagged first word becomes four hashes and any later flagged word a fixed
                    // longer run, whatever the word's length. Example: with x flagged, "x a" gives
                    // "#### a".
                    if (i == 0)
                        FilteredText="####";
                    else
                        FilteredText += " ##################";
                    i++;
                }
                else
                {
                    // i only marks whether a word has been written yet, so the first word gets no
                    // leading space.
                    if (i == 0)
                        FilteredText = word;
                    else
                        FilteredText += " " + word;

                    i++;
                }
            }
            return FilteredText;
        }
    }
    }
