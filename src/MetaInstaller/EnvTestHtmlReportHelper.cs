/*
 * Builds the environment test report as an HTML page in memory and writes it to the log folder as
 * UTF-8. The page has a title, the local time and a list of success, warning, failed and not-run
 * counts, which are read from EnvTestHelper once ProcessResults has been given the results. One
 * heading and one table follow for each test definition. Every piece of text passes through
 * Encode, and a failed write is logged rather than thrown.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Obrotro.MetaInstaller.UI.Resources;

    /// <summary>
    /// Writes the report of the site's environment tests (PreliminarySiteTestResult.html in the log folder),
    /// which the pre-upgrade page opens with "View report".
    /// </summary>
    public static class EnvTestHtmlReportHelper
    {
        internal const string ReportFileName = "PreliminarySiteTestResult.html";

        public static void ConstructTestReport(Dictionary<TestDefinition, List<TestResult>> results)
        {
            // File.WriteAllText replaces any existing file, so the report holds only the latest
            // run.
            var reportFile = Path.Combine(Log.DefaultLogPath, ReportFileName);
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset=\"utf-8\" />");
            html.AppendFormat(CultureInfo.InvariantCulture, "<title>{0}</title>", Encode(PageStrings.ServerPreUpgradeSiteTests_PageTitle)).AppendLine();
            html.AppendLine("<style>body{font-family:Segoe UI,sans-serif} table{border-collapse:collapse} td{border:1px solid #ccc;padding:4px;vertical-align:top}");
            html.AppendLine(".Passed{color:#107c10} .Warning{color:#c19c00} .Failed,.Error,.Unknown{color:#d13438} .NotRun{color:#605e5c}</style>");
            html.AppendLine("</head><body>");
            html.AppendFormat(CultureInfo.InvariantCulture, "<h1>{0}</h1>", Encode(PageStrings.ServerPreUpgradeSiteTests_PageTitle)).AppendLine();
            // Local time in the invariant culture's full date and time pattern, so the layout does
            // not follow the user's culture.
            html.AppendFormat(CultureInfo.InvariantCulture, "<p>{0:F}</p>", DateTime.Now).AppendLine();

            // The four counts below are read from EnvTestHelper after this call, so it stays ahead
            // of them; a null results is passed on as is.
            EnvTestHelper.ProcessResults(results);
            html.AppendLine("<ul>");
            AppendCount(html, EnvTestHelper.SuccessTestCount, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Successful_Singular, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Successful_Plural);
            AppendCount(html, EnvTestHelper.WarnTestCount, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Warning_Singular, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Warning_Plural);
            AppendCount(html, EnvTestHelper.FailedTestCount, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Failed_Singular, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_Failed_Plural);
            AppendCount(html, EnvTestHelper.NotRunTestCount, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_NotRun_Singular, PageStrings.ServerPreUpgradeSiteTests_TestProgressDetail_NotRun_Plural);
            html.AppendLine("</ul>");

            // Null results still give a page with the title and counts, only without suite
            // sections.
            if (results != null)
            {
                foreach (var entry in results)
                {
                    var suiteStatus = EnvTestHelper.Classify(entry.Value);
                    // The suite's status is both the heading's CSS class, which takes its colour
                    // from the style block, and the text after the dash.
                    html.AppendFormat(CultureInfo.InvariantCulture, "<h2 class=\"{0}\">{1} &ndash; {0}</h2>", suiteStatus, Encode(entry.Key.ToString())).AppendLine();
                    html.AppendLine("<table>");
                    foreach (var result in entry.Value)
                    {
                        // Explanations are encoded first, so a null one becomes empty and the
                        // length test drops it; the rest are joined by line breaks in the third
                        // cell.
                        var explanations = result.TestComponents
                            .SelectMany(c => c.TestComponentResults)
                            .Select(r => Encode(r.Explanation))
                            .Where(e => e.Length > 0);
                        html.AppendFormat(
                            CultureInfo.InvariantCulture,
                            "<tr><td>{0}</td><td class=\"{1}\">{1}</td><td>{2}</td></tr>",
                            Encode(result.TestId),
                            result.ResultStatus,
                            string.Join("<br />", explanations)).AppendLine();
                    }

                    html.AppendLine("</table>");
                }
            }

            html.AppendLine("</body></html>");

            try
            {
                File.WriteAllText(reportFile, html.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.TraceErr("Could not write the site test report {0}: {1}", reportFile, ex.Message);
            }
        }

        private static void AppendCount(StringBuilder html, int count, string singularFormat, string pluralFormat)
        {
            // A count of 1 takes the singular text and any other count, 0 included, the plural; a
            // null or empty resource leaves the item out.
            var format = count == 1 ? singularFormat : pluralFormat;
            if (string.IsNullOrEmpty(format))
            {
                return;
            }

            // The resource is filled with the count in the user's culture and then encoded, so
            // markup inside the resource shows as text.
            html.AppendFormat(CultureInfo.InvariantCulture, "<li>{0}</li>", Encode(string.Format(CultureInfo.CurrentCulture, format, count))).AppendLine();
        }

        private static string Encode(string text)
        {
            // Null becomes empty; newlines are turned into br tags after encoding, so they stay
            // line breaks instead of being escaped.
            return WebUtility.HtmlEncode(text ?? string.Empty).Replace("\n", "<br />");
        }
    }
}
