/*
 * These tests run the export executable under mono in a fresh temporary folder whose registry
 * trees the tests seed themselves, so each test controls exactly which per-user and machine keys
 * exist. The constructor creates the folder and Dispose deletes it recursively. Each test seeds
 * keys, calls run, and then checks out.json or the captured output. run waits for the process to
 * exit, so output and errors always hold the latest run.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Daltedor.Perf.Export.Tests
{
    // Runs EmailHeaderMappingExport.exe under mono, as a user does, against Mono's file registry in a fresh folder.
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The trailing backslash lets a header name be appended as a subkey, as in mappings +
        /// "from".
        /// </summary>
        const string mappings = "software\\daltedor\\prefs\\mailheadermappinglist\\";
        const string contentTypes = "software\\daltedor\\prefs\\defaultcontenttype\\email";
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string output;
        string errors;

        public ExportTests()
        {
            Directory.CreateDirectory(dir);
        }
        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
        void seed(string hive, string key, string name, string value)
        {
            // HKCU keys go under home/.mono/registry/CurrentUser and any other hive goes under
            // machine/LocalMachine, the folders that HOME and MONO_REGISTRY_PATH point at in run.
            // Backslashes become folder separators, so each key is one nested directory.
            string folder = Path.Combine(dir, hive == "HKCU" ? "home/.mono/registry/CurrentUser" : "machine/LocalMachine", key.Replace('\\', '/'));
            Directory.CreateDirectory(folder);
            // Each call overwrites values.xml, so a key holds one string value, and name and value
            // go into the XML as given, so they must not contain markup characters.
            File.WriteAllText(Path.Combine(folder, "values.xml"), "<values><value name=\"" + name + "\" type=\"string\">" + value + "</value></values>");
        }
        void run(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmailHeaderMappingExport.exe") + " " + args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "machine");
            using (Process process = Process.Start(info))
            {
                // Both streams are read to the end before waiting, so the asserts see the complete
                // text.
                output = process.StandardOutput.ReadToEnd();
                errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
        void assertJson(string expected)
        {
            // The expected JSON uses single quotes and is normalised through JToken, so the file
            // must match that formatting and key order character for character.
            Assert.Equal(JToken.Parse(expected).ToString(), File.ReadAllText(Path.Combine(dir, "out.json")));
        }

        [Fact]
        public void ExportJoinsBothHivesWithoutKnownDefaults()
        {
            seed("HKCU", mappings + "message-id", "", "hrmMessageID;MsgId");
            seed("HKCU", mappings + "from", "", "FROM;Sender;Absender");
            seed("HKCU", mappings + "unknown", "", "Foo");
            seed("HKLM", "software\\wow6432node\\daltedor\\prefs\\mailheadermappinglist\\from", "", "hrmfrom;Von");
            seed("HKCU", contentTypes, "", "Email|Mail Item");
            seed("HKLM", "software\\wow6432node\\daltedor\\prefs\\defaultcontenttype\\email", "", "e-mail|Memo");
            run("out.json");
            // Only Absender, Von, MsgId, Mail Item and Memo survive from the seeded lists, and the
            // unknown key is absent.
            assertJson("{'EmailHeaderMapping': {'From': ['Absender', 'Von'], 'MessageID': ['MsgId'], 'ContentTypes': ['Mail Item', 'Memo']}}");
            Assert.Contains("WARNING: found global and per-user header mappings.", output);
            Assert.Contains("WARNING: found global and per-user ContentType mappings.", output);
        }

        [Fact]
        public void AppendKeepsExistingValuesWithoutDuplicates()
        {
            // Absender is already present, so the append adds only Von and must leave Cc
            // untouched.
            File.WriteAllText(Path.Combine(dir, "out.json"), "{'EmailHeaderMapping': {'From': ['Absender'], 'Cc': ['Kopie']}}");
            seed("HKCU", mappings + "from", "", "Absender;Von");
            run("-a out.json");
            assertJson("{'EmailHeaderMapping': {'From': ['Absender', 'Von'], 'Cc': ['Kopie']}}");
            Assert.DoesNotContain("WARNING", output);
        }

        [Fact]
        public void OutlookX64ReadsThe64BitBranch()
        {
            seed("HKLM", "software\\microsoft\\office\\16.0\\outlook", "Bitness", "x64");
            seed("HKLM", "software\\daltedor\\prefs\\mailheadermappinglist\\to", "", "An");
            seed("HKLM", "software\\wow6432node\\daltedor\\prefs\\mailheadermappinglist\\cc", "", "Kopie");
            run("out.json");
            // With Bitness set to x64, only the non-wow6432node branch is read, so the Cc key is
            // ignored.
            assertJson("{'EmailHeaderMapping': {'To': ['An']}}");
        }

        [Fact]
        public void HelpWritesNoFile()
        {
            run("-h out.json");
            Assert.StartsWith("Usage: EmailHeaderMappingExport [-h] [-a] <json-file-name>", output);
            Assert.False(File.Exists(Path.Combine(dir, "out.json")));
        }

        [Theory]
        [InlineData("-x out.json", "ERROR: Invalid option: -x")]
        [InlineData("a.json b.json", "ERROR: Multiple output file specified: b.json")]
        [InlineData("", "ERROR: No output file specified.")]
        [InlineData("-a missing.json", "ERROR: Failed to read file: missing.json")]
        [InlineData("-a bad.json", "ERROR: Could not parse content of bad.json")]
        public void ErrorsAreReported(string args, string message)
        {
            // bad.json exists in every case, and the last assert proves that no error run writes
            // any other json file.
            File.WriteAllText(Path.Combine(dir, "bad.json"), "not json");
            run(args);
            Assert.Equal(message, errors.Trim());
            Assert.Equal(new[] { Path.Combine(dir, "bad.json") }, Directory.GetFiles(dir, "*.json"));
        }
    }
}
