/*
 * Part of AvatarModel: resolves the user's character appearance, redirects to a thumbnail URL, and
 * builds body colour fragments from the database. OnGet002 blocks on SetResults, which calls
 * RobloxApiFramework.RCC_GetCharacterAppearanceLatest in-process with this page's HttpContext.
 * SetResults then scans the returned text and picks either the player's asset URL or a not-found
 * URL. After that, AuthModel is set up from the session cookie. The six colour properties each run
 * their own query on avatar_bodycolours keyed by AuthModel.userId. They turn every row's palette
 * index for one body part into a BrickColor element.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;
using System;
using System.Linq;
using web_trunk.Enums;
using web_trunk.Objects;
using web_trunk.Services;
using web_trunk.Services.Internal;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Services;

namespace web_trunk.Pages.Models
{
    public partial class AvatarModel
    {
        /// <summary>
        /// Shared by OnGet002 and the colour properties, which read its userId as their query key.
        /// </summary>
        public AuthenticationModel AuthModel = new AuthenticationModel();

        async Task SetResults(long userId)
        {
            // The controller is built by hand with only an HttpContext, so its Request is this
            // page's request. The callee wraps its XML branches in Ok. Its JSON branch returns a
            // bare anonymous object instead, so that result would give a null cast and an empty
            // results string.
            object appearance = await new RobloxApiFramework { ControllerContext = new ControllerContext { HttpContext = HttpContext } }.RCC_GetCharacterAppearanceLatest(userId, 1818);
            // Any non-string or missing payload becomes "", which then takes the failed branch
            // below.
            string results = (appearance as OkObjectResult)?.Value as string ?? "";

            // Both later assignments use the same property names, types and order. They therefore
            // produce the same anonymous type, which is what lets the variable be reassigned.
            var thumbnail = new { Url = "", State = "", final = false };

            // Only the callee's last XML branch embeds the /asset/?userId= URL. When
            // EmulateLegacyCharacter is set or the thumbnail hash is null, the text holds just the
            // Val element, and this check fails.
            if (results.Contains(Web.Settings.BaseUrl + "/asset/?userId="))
            {
                // The URL repeats the callee's format with a freshly fetched hash, e.g. userId 7
                // gives {BaseUrl}/asset/?userId=7&t={hash}.
                thumbnail = new
                {
                    Url = Web.Settings.BaseUrl + "/asset/?userId=" + userId + "&t=" + UserService.GetPlayerThumbnailHash(userId),
                    State = AssetThumbnailState.InReview.ToString(),
                    final = false
                };
            }
            else
            {
                // Marked final with state Failed, pointing at the site's /notfound path.
                thumbnail = new
                {
                    Url = Web.Settings.BaseUrl + "/notfound",
                    State = AssetThumbnailState.Failed.ToString(),
                    final = true
                };
            }


            // Only Url affects the response. The redirect is set before OnGet002 returns Page.
            Response.Redirect($"{thumbnail.Url}");
        }

        private IActionResult OnGet002(long userId)
        {
            try
            {
                // Wait blocks the request thread until the appearance call finishes. Any exception
                // arrives wrapped in an AggregateException and is caught below.
                SetResults(userId).Wait();

                // Runs after the redirect has been set, and its boolean result is ignored. If
                // SetResults throws, this line is skipped.
                AuthModel.Setup(this.Request.Cookies[".ROBLOSECURITY"]);
            }

            catch (Exception)
            {
                // Sets a redirect to an error page, but the method still returns Page afterwards.
                Response.Redirect("https://www.revival.example/opps");
            }

            return Page();
        }

        /// <summary>
        /// Opens a new connection per read. Each row for the user appends one element, so zero rows
        /// give "" and two rows give two concatenated elements.
        /// </summary>
        private string HeadHexColor002
        {
            get
            {
                string ColourCode = "";
                using (var Con = DatabaseFramework.connection)
                {
                    Con.Open();
                    using (var Command = new NpgsqlCommand("SELECT * FROM avatar_bodycolours WHERE userid = @userid;", Con))
                    {
                        Command.Parameters.AddWithValue("userid", AuthModel.userId);
                        var sqlReader = Command.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            // The column is unboxed with (int), which requires an int value and
                            // throws on NULL or another type. Example: a palette entry whose
                            // RGBValue is {10, 20, 30} yields <BrickColor Red="10" Green="20"
                            // Blue="30"/>.
                            ColourCode = ColourCode + "<BrickColor Red=\"" + BodyColorModel.Colors[(int)sqlReader["HeadColour"]].RGBValue[0] + "\" Green=\"" + BodyColorModel.Colors[(int)sqlReader["HeadColour"]].RGBValue[1] + "\" Blue=\"" + BodyColorModel.Colors[(int)sqlReader["HeadColour"]].RGBValue[2] + "\"/>";
                        }
                    }
                }
                return ColourCode;
            }
        }

        /// <summary>
        /// Same query and output format as the head colour, but reads the LeftLeg column.
        /// </summary>
        private string LeftLegHexColor002
        {
            get
            {
                string ColourCode = "";
                using (var Con = DatabaseFramework.connection)
                {
                    Con.Open();
                    using (var Command = new NpgsqlCommand("SELECT * FROM avatar_bodycolours WHERE userid = @userid;", Con))
                    {
                        Command.Parameters.AddWithValue("userid", AuthModel.userId);
                        var sqlReader = Command.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            ColourCode = ColourCode + "<BrickColor Red=\"" + BodyColorModel.Colors[(int)sqlReader["LeftLeg"]].RGBValue[0] + "\" Green=\"" + BodyColorModel.Colors[(int)sqlReader["LeftLeg"]].RGBValue[1] + "\" Blue=\"" + BodyColorModel.Colors[(int)sqlReader["LeftLeg"]].RGBValue[2] + "\"/>";
                        }
                    }
                }
                return ColourCode;
            }
        }

        /// <summary>
        /// Same as the head colour, but reads the LeftArm column.
        /// </summary>
        private string LeftArmHexColor002
        {
            get
            {
                string ColourCode = "";
                using (var Con = DatabaseFramework.connection)
                {
                    Con.Open();
                    using (var Command = new NpgsqlCommand("SELECT * FROM avatar_bodycolours WHERE userid = @userid;", Con))
                    {
                        Command.Parameters.AddWithValue("userid", AuthModel.userId);
                        var sqlReader = Command.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            ColourCode = ColourCode + "<BrickColor Red=\"" + BodyColorModel.Colors[(int)sqlReader["LeftArm"]].RGBValue[0] + "\" Green=\"" + BodyColorModel.Colors[(int)sqlReader["LeftArm"]].RGBValue[1] + "\" Blue=\"" + BodyColorModel.Colors[(int)sqlReader["LeftArm"]].RGBValue[2] + "\"/>";
                        }
                    }
                }
                return ColourCode;
            }
        }

        /// <summary>
        /// Same as the head colour, but reads the RightLeg column.
        /// </summary>
        private string RightLegHexColor002
        {
            get
            {
                string ColourCode = "";
                using (var Con = DatabaseFramework.connection)
                {
                    Con.Open();
                    using (var Command = new NpgsqlCommand("SELECT * FROM avatar_bodycolours WHERE userid = @userid;", Con))
                    {
                        Command.Parameters.AddWithValue("userid", AuthModel.userId);
                        var sqlReader = Command.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            ColourCode = ColourCode + "<BrickColor Red=\"" + BodyColorModel.Colors[(int)sqlReader["RightLeg"]].RGBValue[0] + "\" Green=\"" + BodyColorModel.Colors[(int)sqlReader["RightLeg"]].RGBValue[1] + "\" Blue=\"" + BodyColorModel.Colors[(int)sqlReader["RightLeg"]].RGBValue[2] + "\"/>";
                        }
                    }
                }
                return ColourCode;
            }
        }

        /// <summary>
        /// Same as the head colour, but reads the RightArm column.
        /// </summary>
        private string RightArmHexColor002
        {
            get
            {
                string ColourCode = "";
                using (var Con = DatabaseFramework.connection)
                {
                    Con.Open();
                    using (var Command = new NpgsqlCommand("SELECT * FROM avatar_bodycolours WHERE userid = @userid;", Con))
                    {
                        Command.Parameters.AddWithValue("userid", AuthModel.userId);
                        var sqlReader = Command.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            ColourCode = ColourCode + "<BrickColor Red=\"" + BodyColorModel.Colors[(int)sqlReader["RightArm"]].RGBValue[0] + "\" Green=\"" + BodyColorModel.Colors[(int)sqlReader["RightArm"]].RGBValue[1] + "\" Blue=\"" + BodyColorModel.Colors[(int)sqlReader["RightArm"]].RGBValue[2] + "\"/>";
                        }
                    }
                }
                return ColourCode;
            }
        }

        /// <summary>
        /// Same as the head colour, but reads the Torso column.
        /// </summary>
        private string TorsoHexColor002
        {
            get
            {
                string ColourCode = "";
                using (var Con = DatabaseFramework.connection)
                {
                    Con.Open();
                    using (var Command = new NpgsqlCommand("SELECT * FROM avatar_bodycolours WHERE userid = @userid;", Con))
                    {
                        Command.Parameters.AddWithValue("userid", AuthModel.userId);
                        var sqlReader = Command.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            ColourCode = ColourCode + "<BrickColor Red=\"" + BodyColorModel.Colors[(int)sqlReader["Torso"]].RGBValue[0] + "\" Green=\"" + BodyColorModel.Colors[(int)sqlReader["Torso"]].RGBValue[1] + "\" Blue=\"" + BodyColorModel.Colors[(int)sqlReader["Torso"]].RGBValue[2] + "\"/>";
                        }
                    }
                }
                return ColourCode;
            }
        }

        private object OwnedAssets002
        {
            get
            {
                // Each read returns a new, empty object.
                return new object();
            }
        }
    }
}
