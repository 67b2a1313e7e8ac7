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
            string[] Filtered = Text.Split(" ");
            string TempString = "";
            int i = 0;
            foreach (var fil in Filtered)
            {
                if (IsFiltered(fil))
                {
                    if (i == 0)
                        TempString="####";
                    else
                        TempString += " ##################";
                    i++;
                }
                else
                {
                    if (i == 0)
                        TempString = fil.ToString();
                    else
                        TempString += " " + fil;

                    i++;
                }
            }
            return TempString;
        }
    }
    }
