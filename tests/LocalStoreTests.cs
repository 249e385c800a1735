/*
 * Keeping the data: LocalStore.Save, Read and Clear on a file in a new temporary folder, as Commit,
 * LoadScope and the about dialog call them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Shishi.Tests
{
    public class LocalStoreTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "shishi-" + Guid.NewGuid().ToString("N"));
        readonly string store;
        public LocalStoreTests() { store = Path.Combine(folder, "guest.dat"); }
        public void Dispose() { if (Directory.Exists(folder)) Directory.Delete(folder, true); }

        [Fact]
        public void SaveReadAndClearKeepTheListAndItsBackup()
        {
            Assert.Empty(LocalStore.Read(store));
            var first = new List<Item> { new Item { Title = "组会", Day = "2026-12-17", Start = "09:30", End = "11:00", Reminder = 15, Notes = "带电脑" } };
            LocalStore.Save(store, first);
            Assert.DoesNotContain("组会", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(store)));
            Item read = LocalStore.Read(store).Single();
            Assert.Equal(new object[] { first[0].Id, first[0].Key(), 15, "带电脑" }, new object[] { read.Id, read.Key(), read.Reminder, read.Notes });
            var second = first.Concat(new[] { new Item { Title = "买菜" } }).ToList();
            LocalStore.Save(store, second);
            Assert.Equal(2, LocalStore.Read(store).Count);
            Assert.Single(LocalStore.Read(store + ".bak"));
            Assert.Empty(Directory.GetFiles(folder, "*.tmp"));
            LocalStore.Clear(store);
            Assert.False(File.Exists(store)); Assert.False(File.Exists(store + ".bak"));
            Assert.Empty(LocalStore.Read(store));
        }

        [Fact]
        public void ReadRefusesTheWholeFileOnAnyFault()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(store, LocalStore.Seal(new List<Item> { new Item { Title = "组会" }, new Item { Title = "" } }));
            Assert.Throws<InvalidDataException>(() => LocalStore.Read(store));
            var a = new Item { Title = "组会" }; Item b = a.Copy(); b.Title = "买菜";
            File.WriteAllBytes(store, LocalStore.Seal(new List<Item> { a, b }));
            Assert.Throws<InvalidDataException>(() => LocalStore.Read(store));
            File.WriteAllBytes(store, new byte[] { 1, 2, 3 });
            Assert.ThrowsAny<Exception>(() => LocalStore.Read(store));
            File.Move(store, store + ".bak");
            Assert.Throws<IOException>(() => LocalStore.Read(store));
        }
    }
}
