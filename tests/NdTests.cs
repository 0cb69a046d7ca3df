/*
 * These xUnit tests cover the nd library: bundle decryption on a worker thread and as a coroutine,
 * the AES helpers, file reads and writes, screen and console logging, and the singleton base
 * classes. Asynchronous calls return a handle that TestPlayer.RunUntil polls until it reports
 * done. Several tests change static state: the global key, SceenLog.maxLogCount and the NDLog
 * flags. NDLog restores its flags in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using nd;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class NdTests
    {
        // One key for the process: DecryptThread and DecryptCor keep the first key they decrypt.
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("test-bundle-key-0123456789");
        /// <summary>
        /// SetGlobalKey takes the key in this form: the raw Key encrypted with AESUtil and then
        /// Base64-encoded.
        /// </summary>
        private static readonly string GlobalKey = Convert.ToBase64String(AESUtil.AesEncrypt(Key));

        // A bundle as 001_nd reads it: the "ND" header (company 'N','D', version, algorithm '1',
        // replace '1', two reserve bytes) in place of "UnityFS", and the body XORed by FastEncrypt.
        private static (byte[] plain, byte[] encrypted) MakeBundle()
        {
            // The plain bundle starts with "UnityFS", so a test can later check that decryption
            // restored the real header.
            var plain = Encoding.ASCII.GetBytes("UnityFS\nCube\n" + new string('x', 3000)).ToArray();
            var encrypted = (byte[])plain.Clone();
            // The header is seven bytes, the same length as "UnityFS", so it overwrites the magic
            // in place and the body keeps its offsets.
            Encoding.ASCII.GetBytes("ND\u00011100").CopyTo(encrypted, 0);
            // Setup asserts the true return, so a failed encryption fails here and not later as a
            // wrong decryption result.
            Assert.True(FastEncrypt.EncryptDecrypt(encrypted, Key, 7, 8));
            return (plain, encrypted);
        }

        [Fact]
        public void DecryptThreadRestoresUnityFsBundle()
        {
            var (plain, encrypted) = MakeBundle();
            // The "ND" header is what marks the bytes as needing decryption.
            Assert.True(DecryptThread.IsNeedDecrypt(encrypted));
            DecryptThread.SetGlobalKey(GlobalKey);
            var info = DecryptThread.DecryptAsync(encrypted);
            TestPlayer.RunUntil(() => info.isDone);
            // The worker thread is stopped once the result is in.
            DecryptThread.Stop();
            Assert.True(info.isSuccess);
            Assert.Equal(plain, info.data);
        }

        [Fact]
        public void DecryptCorRestoresBundleAsCoroutine()
        {
            var (plain, encrypted) = MakeBundle();
            // DecryptCor is a component, so it needs a GameObject to run its coroutine over
            // frames.
            var cor = new GameObject("Decrypt").AddComponent<DecryptCor>();
            DecryptCor.SetGlobalKey(GlobalKey);
            var info = cor.DecryptAsync(encrypted);
            TestPlayer.RunUntil(() => info.isDone);
            Assert.True(info.isSuccess);
            Assert.Equal(plain, info.data);
            Assert.Equal("UnityFS", Encoding.ASCII.GetString(info.data, 0, 7));
            UnityEngine.Object.Destroy(cor.gameObject);
        }

        [Fact]
        public void DecryptRejectsUnknownAlgorithm()
        {
            var (_, encrypted) = MakeBundle();
            // Index 3 is the algorithm byte, after 'N', 'D' and the version. Changing it to '9'
            // must still finish, but with isSuccess false.
            encrypted[3] = (byte)'9';
            DecryptThread.SetGlobalKey(GlobalKey);
            var info = DecryptThread.DecryptAsync(encrypted);
            TestPlayer.RunUntil(() => info.isDone);
            DecryptThread.Stop();
            Assert.False(info.isSuccess);
        }

        [Fact]
        public void AesRoundTripsStringsAndReservesRoom()
        {
            // The string overload must handle non-ASCII text, so the round trip uses UTF-8
            // decoding.
            var encrypted = AESUtil.AesEncrypt("小文件 AES text");
            Assert.Equal("小文件 AES text", Encoding.UTF8.GetString(AESUtil.AesDecrypt(encrypted)));

            // Offset 0 with 7 reserved bytes gives a result that starts with seven zero bytes.
            // AesDecrypt then skips them when given the same count.
            var withRoom = AESUtil.AesEncrypt(Key, 0, 7);
            Assert.Equal(new byte[7], withRoom.Take(7).ToArray());
            Assert.Equal(Key, AESUtil.AesDecrypt(withRoom, 7));
        }

        [Fact]
        public void FileUtilReadsWritesRenamesSyncAndAsync()
        {
            var dir = TestPlayer.TempDir();
            var path = Path.Combine(dir, "sub", "a.bin");
            // Offset 1 and count 3 write only bytes 2, 3 and 4. The call also succeeds when the
            // "sub" folder is not in the temp directory yet.
            Assert.True(FileUtil.WriteFile(path, new byte[] { 1, 2, 3, 4 }, 1, 3));
            Assert.Equal(new byte[] { 2, 3, 4 }, FileUtil.ReadBineryFile(path));
            Assert.Equal(3, FileUtil.GetFileLength(path));

            var read = FileUtil.ReadFileAsync(path);
            TestPlayer.RunUntil(() => read.isReadComplete);
            Assert.False(read.isError);
            Assert.Equal(new byte[] { 2, 3, 4 }, read.readedBytes);

            var text = Path.Combine(dir, "b.txt");
            var written = false;
            Assert.True(FileUtil.WriteTextFileAsync(text, "hello", () => written = true));
            TestPlayer.RunUntil(() => written);
            Assert.Equal("hello", FileUtil.ReadTextFile(text));

            // The rename replaces the existing a.bin and removes b.txt.
            FileUtil.RenameFile(text, path);
            Assert.Equal("hello", FileUtil.ReadTextFile(path));
            Assert.False(File.Exists(text));
            // A missing file reports length 0, and an async read of it returns null, not a handle.
            Assert.Equal(0, FileUtil.GetFileLength(text));
            Assert.Null(FileUtil.ReadFileAsync(text));
        }

        [Fact]
        public void FileUtilReadsAsyncAFileThatIsOpenForReading()
        {
            var path = Path.Combine(TestPlayer.TempDir(), "a.bin");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            // The open read handle is kept while ReadFileAsync runs, so the read must succeed
            // alongside an existing reader.
            using (File.OpenRead(path))
            {
                var read = FileUtil.ReadFileAsync(path);
                TestPlayer.RunUntil(() => read.isReadComplete);
                Assert.False(read.isError);
                Assert.Equal(new byte[] { 1, 2, 3 }, read.readedBytes);
            }
        }

        [Fact]
        public void SceenLogShowsLastLinesOnlyWhenEnabled()
        {
            var log = new GameObject("Log").AddComponent<SceenLog>();
            // With the limit at 2, adding three lines keeps only "two" and "three".
            SceenLog.maxLogCount = 2;
            foreach (var line in new[] { "one", "two", "three" })
                SceenLog.AddLog(line);
            TestPlayer.Start();
            Player.RunUntil(() => true); // one frame
            // Nothing is drawn while enable is false, even though lines are queued.
            Assert.Equal("", Player.ScreenText);
            log.enable = true;
            Player.RunUntil(() => true);
            Assert.Equal("two\nthree", Player.ScreenText);
            UnityEngine.Object.Destroy(log.gameObject);
        }

        [Fact]
        public void NDLogWritesTimestampedLinesWhenEnabled()
        {
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                // Logging while disabled must write nothing to Console.Out.
                NDLog.Enable = false;
                NDLog.Log("hidden", "File", "Func");
                NDLog.Enable = true;
                NDLog.SDKVersion = "1.2";
                NDLog.Log("shown", "File", "Func");
            }
            finally
            {
                // The real stdout and the NDLog statics are restored even if logging throws, so
                // later tests see the defaults.
                Console.SetOut(stdout);
                NDLog.Enable = false;
                NDLog.SDKVersion = "";
            }
            Assert.DoesNotContain("hidden", output.ToString());
            // The expected line is the SDK version in brackets, a timestamp with a fourth
            // two-digit time field, then the file, the function and the message.
            Assert.Matches(@"^\[1\.2\]\d{4}/\d\d/\d\d \d\d:\d\d:\d\d:\d\d -- \[File\] Func\(\): shown", output.ToString());
        }

        /// <summary>
        /// These are empty subclasses, so each test checks only the behavior of its base class.
        /// </summary>
        private class Counter : Singleton<Counter> { }
        private class Scene : MonoSingleton<Scene> { }
        private class Auto : AutoSingleton<Auto> { }

        [Fact]
        public void SingletonsKeepOneInstance()
        {
            Assert.Same(Counter.Instance, Counter.Instance);

            var first = new GameObject("first").AddComponent<Scene>();
            var second = new GameObject("second").AddComponent<Scene>();
            // The first instance added stays the Instance. A later duplicate does not replace it,
            // and destroying that duplicate leaves it in place.
            Assert.Same(first, Scene.Instance);
            UnityEngine.Object.Destroy(second.gameObject);
            Assert.Same(first, Scene.Instance);
            UnityEngine.Object.Destroy(first.gameObject);
            Assert.False(Scene.IsValid);

            var auto = Auto.Instance;
            Assert.Same(auto, Auto.Instance);
            // AutoSingleton creates its own GameObject on first access and names it after the
            // type.
            Assert.Equal(typeof(Auto).ToString(), auto.gameObject.name);
            UnityEngine.Object.Destroy(auto.gameObject);
            Assert.False(Auto.IsValid);
        }
    }
}
