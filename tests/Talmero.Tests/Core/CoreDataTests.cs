/*
 * Each test makes a small value, runs it through a Talmero.Core helper and checks what comes back.
 * The bit set, native array, observable list and dictionary, settings file, folder copy, zip, hash
 * and AES helpers are covered in turn. File tests work in Dir, the temporary folder that
 * TempFolderFixture makes under the prefix passed to its constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Talmero.Core;

namespace Talmero.Tests.Core
{
    /// <summary>
    /// Part 013's data jobs: typed ids and bit sets, observable collections, settings files, file
    /// utilities, tooth ids and encryption.
    /// </summary>
    public class CoreDataTests : TempFolderFixture
    {
        public CoreDataTests() : base("talmero-core-") { }

        [Test]
        public void BitSetEnumeratesTheIdsThatAreSet()
        {
            // Set returns the set, so the calls chain; the bit for 64 is set and then cleared,
            // which leaves 3 and 99.
            var set = new FaceBitSet(100);
            set.Set(new FaceId(3)).Set(new FaceId(64)).Set(new FaceId(99));
            set.Reset(new FaceId(64));

            Assert.That(set.Count(), Is.EqualTo(2));
            // Enumeration gives the set ids in ascending order.
            Assert.That(set.Select(id => id.ToIndex32()), Is.EqualTo(new[] { 3, 99 }));
        }

        [Test]
        public void JaggedNativeArrayIsReinterpretedOnlyAsElementsOfItsSize()
        {
            // The shared one-time setup runs before any native array is made.
            Tests.IData.MeshTests.InitializeOnce();
            // Two rows, of 2 and 4 ints.
            var rows = new TalmeroNativeArray2D<int>(new[] { 2, 4 });
            try
            {
                // A float is four bytes like an int, so row 1 keeps its 4 elements.
                Assert.That(rows.Reinterpret<float>()[1].Length, Is.EqualTo(4));
                // As longs, the rows would keep their int counts and run past their blocks.
                Assert.Throws<InvalidOperationException>(() => rows.Reinterpret<long>());
            }
            finally
            {
                // Freeing the array in finally releases its native memory even when an assertion
                // fails.
                rows.Dispose();
            }
        }

        [Test]
        public void ObservableCollectionsRaiseTheirChanges()
        {
            var list = new TalmeroObservableList<string>();
            var listActions = new List<CollectionChangeType>();
            list.CollectionChanged += (_, e) => listActions.Add(e.Action);
            list.Add("a");
            list.NotifyItemChanged(0, "Name");
            list.Remove("a");
            // By this point the list is already empty, and Clear still raises its event.
            list.Clear();

            var dictionary = new TalmeroObservableDictionary<int, string>();
            var dictionaryActions = new List<DictionaryChangeType>();
            dictionary.CollectionChanged += (_, e) => dictionaryActions.Add(e.Action);
            dictionary.Add(1, "a");
            // Assigning through the indexer to a key that exists raises Replace, not Add.
            dictionary[1] = "b";
            dictionary.Remove(1);

            Assert.That(listActions, Is.EqualTo(new[] { CollectionChangeType.Add, CollectionChangeType.ItemChanged, CollectionChangeType.Remove, CollectionChangeType.Clear }));
            Assert.That(dictionaryActions, Is.EqualTo(new[] { DictionaryChangeType.Add, DictionaryChangeType.Replace, DictionaryChangeType.Remove }));
        }

        [Test]
        public void SettingsFileIsWrittenAndReadBack()
        {
            // Pointing directoryPath at Dir keeps the settings file inside the test's temporary
            // folder.
            var setting = new InputKeySetting { directoryPath = Dir };
            setting.keyData = new Dictionary<string, Dictionary<string, string>> { ["View"] = new() { ["Top"] = "F1" } };
            // Write and Read report success as true.
            Assert.That(setting.Write(), Is.True);

            var read = new InputKeySetting { directoryPath = Dir };
            Assert.That(read.Read(), Is.True);
            Assert.That(read.keyData["View"]["Top"], Is.EqualTo("F1"));
        }

        [Test]
        public void FolderIsCopiedZippedAndHashed()
        {
            var source = Path.Combine(Dir, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "abc");

            // The copy includes the nested sub folder.
            Assert.That(IOUtils.CopyDirectory(source, Path.Combine(Dir, "copy")), Is.EqualTo(IOResult.Success));
            IOUtils.CreateZip(source, Path.Combine(Dir, "a.zip"));
            // The zip is made from the source folder and extracted to a third place, and the
            // extracted file is the one hashed.
            IOUtils.ExtractZip(Path.Combine(Dir, "a.zip"), Path.Combine(Dir, "unzipped"));

            var file = Path.Combine(Dir, "unzipped", "sub", "a.txt");
            Assert.That(File.ReadAllText(Path.Combine(Dir, "copy", "sub", "a.txt")), Is.EqualTo("abc"));
            // MD5 is returned as lowercase hex digits, while XXHash32 below is returned as a
            // decimal number.
            Assert.That(IOUtils.GetFileHash(file, HashType.MD5), Is.EqualTo("900150983cd24fb0d6963f7d28e17f72"));
            Assert.That(IOUtils.GetFileHash(file, HashType.XXHash32), Is.EqualTo("852579327"));
        }

        [Test]
        public void AesRoundTripGivesBackTheText()
        {
            const string key = "0123456789abcdef0123456789abcdef";
            const string iv = "0123456789abcdef";
            // The helper takes the key and IV as strings and returns the cipher as a string, which
            // is compared with the plain text and then decrypted back.
            var cipher = EncryptionUtils.EncryptAES256("patient 42", key, iv);

            Assert.That(cipher, Is.Not.EqualTo("patient 42"));
            Assert.That(EncryptionUtils.DecryptAES256(cipher, key, iv), Is.EqualTo("patient 42"));
        }
    }
}
