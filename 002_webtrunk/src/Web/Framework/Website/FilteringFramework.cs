using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Controllers;     
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Website
{
    public class FilteringFramework : ControllerBase
    {
        public static string[] ClientFilteredWords;
        public static string[] WebFilteredWords;
        public static bool IsFiltered(string Text, string? Password = null)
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

        public static async Task<bool> IsTaken(string username)
        {
            return false;
        }

        public static string FilterString(string Text)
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
