using System;
using System.Linq;
using System.Text;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.Services;

namespace Telerik.JustCode.Formatter.Configuration {
    /// <summary>
    /// A helper class that provides formatting services for preview content.
    /// </summary>
    public static class CodeStyleSettingsHelper {
        /// <summary>
        /// The search pattern used to find the previewable text during formatting.
        /// </summary>
        public const string ShouldFormatPreviewTag = "TO_FORMAT_PREVIEW";

        /// <summary>
        /// The text occuring after this token will need to be formatted.
        /// </summary>
        public const string PreviewTextStartTag = "PREVIEW_START";

        /// <summary>
        /// The text occuring after this token will NOT need to be formatted.
        /// </summary>
        public const string PreviewTextEndTag = "PREVIEW_END";

        /// <summary>
        /// Formats the preview text for the options formatter tab.
        /// </summary>
        /// <param name="overridenSettings">The settings.</param>
        /// <param name="previewText">Input text to be formatted.</param>
        /// <param name="languageName">Name of the language.</param>
        /// <param name="formattingService"> formatting service  </param>
        /// <returns>Preview code formatted according to settings.</returns>
        public static string FormatPreviewText(IFormattingService formattingService,FormatterSettingsData overridenSettings, string previewText, string languageName) {
            // Text without the marker on its first line is returned as is, and null becomes an
            // empty string.
            if (!ShouldFormatPreviewText(previewText)) {
                return previewText ?? string.Empty;
            }

            if (formattingService != null) {

                string final = formattingService.PreviewFormat(previewText, languageName, overridenSettings);
                // An empty result from the service shows the same notice as having no service at
                // all.
                if (string.IsNullOrEmpty(final)) {
                    final = "No preview available at the moment.\r\nPlease load a solution first.";
                }
                else {
                    final = ExtractTextForPreview(final);
                }
                return final;
            }
            else {
                return "No preview available at the moment.\r\nPlease load a solution first.";
            }
        }

        /// <summary>
        /// Determines whether [should format preview text] [the specified preview text].
        /// </summary>
        /// <param name="previewText">The preview text.</param>
        /// <returns><c>true</c> if [should format preview text] [the specified preview text]; otherwise, <c>false</c>.</returns>
        public static bool ShouldFormatPreviewText(string previewText) {
            if (!string.IsNullOrEmpty(previewText)) {
                // Only the first line is checked, so a marker on any later line does not trigger
                // formatting.
                var textLines = previewText.SplitInLines();
                if (textLines.Any()) {
                    return textLines[0].Contains(ShouldFormatPreviewTag);
                }
            }
            return false;
        }

        /// <summary>
        /// Extracts the text for preview.
        /// </summary>
        /// <param name="previewText">The preview text.</param>
        /// <returns>System.String.</returns>
        public static string ExtractTextForPreview(string previewText) {
            if (!string.IsNullOrEmpty(previewText)) {
                var textLines = previewText.SplitInLines();
                if (textLines.Any()) {
                    // Lines up to and including the first start marker are dropped. If there is no
                    // start marker, nothing is left and the whole input is returned unchanged.
                    var intialText = textLines.SkipWhile(line => !line.Contains(PreviewTextStartTag)).Skip(1);
                    if (intialText.Any()) {
                        // The end marker line and everything after it are excluded. Without an end
                        // marker, the text runs to the end.
                        var finalText = intialText.TakeWhile(line => !line.Contains(PreviewTextEndTag)).ToList();
                        var sb = new StringBuilder();
                        // The first kept line sets how much indentation is removed from every
                        // line. If the start marker is the last line or is followed directly by
                        // the end marker, the list is empty and indexing it throws.
                        int indentation = CalculateIndentation(finalText[0]);
                        for (int i = 0; i < finalText.Count; i++) {
                            var actualText = finalText[i];
                            string text;
                            // A line no longer than the indentation is kept whole rather than cut
                            // to empty. For example, with an indentation of 4, a 4-character blank
                            // line stays as it is.
                            if (indentation < actualText.Length) {
                                text = actualText.Substring(indentation);
                            }
                            else {
                                text = actualText;
                            }
                            // No line break is added after the last line, so the result has no
                            // trailing newline.
                            if (i < finalText.Count - 1) {
                                sb.AppendLine(text);
                            }
                            else {
                                sb.Append(text);
                            }
                        }
                        return sb.ToString();
                    }
                    return previewText;
                }
            }
            // Null or empty input gives null here, unlike the empty string returned by
            // FormatPreviewText.
            return null;
        }

        /// <summary>
        /// Calculates the indentation.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>System.Int32.</returns>
        public static int CalculateIndentation(string text) {
            // Counts leading spaces and tabs, one each, so a tab and a space weigh the same. For
            // example, "\t  x" gives 3.
            int indentationAmount = 0;
            if (!string.IsNullOrEmpty(text)) {
                foreach (char ch in text) {
                    if (ch == ' ' || ch == '\t') {
                        indentationAmount++;
                    }
                    else {
                        break;
                    }
                }
            }
            return indentationAmount;
        }
    }
}
