/*
 * Writes a strings file for a made-up language beside the test binaries, selects a regional code
 * for it and checks lookups, then restores the language and deletes the file.
 */
using PelvaZo.Services;
using Xunit;

namespace PelvaZo.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void ChosenLanguageFallsBackToItsNeutralFileThenToEnglish()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", "Strings");
            var file = Path.Combine(folder, "strings.xx.xml");
            File.WriteAllText(file, "<strings language=\"Test\"><string key=\"Free\">Gratis</string></strings>");
            var previous = TranslationService.LanguageCode;
            try
            {
                Assert.Contains(file, TranslationService.GetAvailableTranslationFiles());
                Assert.Equal("Test", TranslationService.GetLanguageName(file));

                // xx-YY has no file, so xx is used; Teams is missing there and falls back to
                // English, and an unknown key gives null.
                TranslationService.LanguageCode = "xx-YY";
                Assert.Equal("Gratis", TranslationService.GetValue("Free"));
                Assert.Equal("Teams", TranslationService.GetValue("Teams"));
                Assert.Null(TranslationService.GetValue("NoSuchKey"));
            }
            finally
            {
                TranslationService.LanguageCode = previous;
                File.Delete(file);
            }
        }
    }
}
