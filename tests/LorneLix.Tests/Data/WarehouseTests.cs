/*
 * Tests the warehouse stores, which save, load and delete items by their Guid Id and raise Saved
 * and Deleted events. They cover a data-contract store writing one XML file per item, an in-memory
 * store, the obsolete file store, and a resolver that maps renamed data contracts back to their
 * types. File tests each work in a fresh temp folder and remove it in a finally block, so a failed
 * assertion still cleans up. Listener records the items each event carries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LorneLix.Data.Warehouse;
using Xunit;

namespace LorneLix.Tests.Data
{
    public class WarehouseTests
    {
        [Fact]
        public void XmlFileWarehouseSavesLoadsDeletesAndRaisesItsEvents()
        {
            // A Guid-named folder keeps runs apart and starts every run empty.
            var folder = Path.Combine(Path.GetTempPath(), "warehouse-" + Guid.NewGuid().ToString("N"));
            try
            {
                var warehouse = new DataContractWarehouse<Profile>(new GuidXmlFileCrudStrategy(folder));
                var listener = new Listener();
                warehouse.Saved += listener.OnSaved;
                warehouse.Deleted += listener.OnDeleted;
                var loadedOnSave = new List<bool>();
                // This handler loads the item back while Saved is being raised. All three saves
                // succeed here, so the file is already written when the event fires.
                warehouse.Saved += (s, e) => loadedOnSave.Add(warehouse.LoadById(e.Item.Id, out _));
                var profile = new Profile { Id = Guid.NewGuid(), Name = "North/Main", Limit = 12.5m };

                Assert.True(warehouse.Save(profile));
                // Each file is named from the id, "__" and the item's name with "/" removed:
                // "North/Main" becomes "NorthMain".
                Assert.Equal(new[] { profile.Id + "__NorthMain.xml" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                Assert.True(warehouse.LoadById(profile.Id, out var loaded));
                Assert.Equal("North/Main", loaded.Name);
                Assert.Equal(12.5m, loaded.Limit);

                profile.Name = "Renamed";
                Assert.True(warehouse.Save(profile));
                var other = new Profile { Id = Guid.NewGuid(), Name = "Other" };
                Assert.True(warehouse.Save(other));
                // Two files after a rename and a second item show that resaving replaced the
                // old-named file instead of leaving it beside the new one.
                Assert.Equal(2, Directory.GetFiles(folder).Length);
                Assert.Equal(new[] { true, true, true }, loadedOnSave);
                // An empty file whose name does not start with an id does not stop LoadAll, which
                // still returns exactly the two profiles.
                File.WriteAllText(Path.Combine(folder, "readme__notes.xml"), "");
                Assert.True(warehouse.LoadAll(out var all));
                Assert.Equal(new[] { "Other", "Renamed" }, all.Select(p => p.Name).OrderBy(n => n));

                Assert.True(warehouse.Delete(profile));
                Assert.False(warehouse.LoadById(profile.Id, out _));
                // The same instance is saved twice, so it appears twice before other.
                Assert.Equal(new[] { profile, profile, other }, listener.Saved);
                Assert.Equal(new[] { profile }, listener.Deleted);

                // A file that does not read is moved aside, and a default item stands in for its id.
                File.WriteAllText(Path.Combine(folder, other.Id + "__Other.xml"), "not xml");
                // The default item carries the same id as the broken file, so it can stand in for
                // that id.
                var fallback = new Profile { Id = other.Id, Name = "Default" };
                var withDefault = new DataContractWarehouse<Profile>(new GuidXmlFileCrudStrategy(folder), fallback);
                // Loading still reports success, but it hands back the default instance and moves
                // the broken file into the FailedToLoad subfolder.
                Assert.True(withDefault.LoadById(other.Id, out var stand));
                Assert.Same(fallback, stand);
                Assert.True(File.Exists(Path.Combine(folder, "FailedToLoad", other.Id + "__Other.xml")));
                // The deleted profile and the moved file leave only the default item for LoadAll.
                Assert.True(withDefault.LoadAll(out var onlyDefault));
                Assert.Same(fallback, onlyDefault.Single());
                GC.KeepAlive(listener);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void InMemoryWarehouseKeepsItemsByIdAndRaisesItsEvents()
        {
            var warehouse = new InMemoryWarehouse<Profile>();
            var listener = new Listener();
            warehouse.Saved += listener.OnSaved;
            warehouse.Deleted += listener.OnDeleted;
            var profile = new Profile { Id = Guid.NewGuid(), Name = "One" };

            Assert.True(warehouse.Save(profile));
            // Saving an item with an existing id replaces the stored one.
            Assert.True(warehouse.Save(new Profile { Id = profile.Id, Name = "Replaced" }));
            Assert.True(warehouse.LoadById(profile.Id, out var loaded));
            Assert.Equal("Replaced", loaded.Name);
            // A null item is refused and raises no event, as the Saved count of 2 below confirms.
            Assert.False(warehouse.Save(null));
            Assert.True(warehouse.Delete(loaded));
            // Deleting an id that is already gone returns false and raises no second Deleted.
            Assert.False(warehouse.Delete(loaded));
            Assert.True(warehouse.LoadAll(out var all));
            Assert.Empty(all);
            Assert.Equal(2, listener.Saved.Count);
            Assert.Equal(new[] { loaded }, listener.Deleted);

            // Once the handler is removed, further saves no longer reach the listener.
            warehouse.Saved -= listener.OnSaved;
            warehouse.Save(profile);
            Assert.Equal(2, listener.Saved.Count);
        }

#pragma warning disable CS0618 // Warehouse is marked obsolete but is still the library's own type.
        [Fact]
        public void ObsoleteWarehouseLoadsItsOwnFilesAndRefusesOtherTypes()
        {
            var folder = Path.Combine(Path.GetTempPath(), "warehouse-" + Guid.NewGuid().ToString("N"));
            try
            {
                var warehouse = new Warehouse<Profile>(folder);
                // Extra is typed as object, so the dictionary has to round-trip as a known type
                // for the cast below to hold.
                var kept = new Profile { Id = Guid.NewGuid(), Name = "Kept", Extra = new Dictionary<string, decimal> { ["limit"] = 2.5m } };
                Assert.True(warehouse.Save(kept));
                Assert.True(warehouse.LoadById(kept.Id, out var loaded));
                Assert.Equal(2.5m, ((Dictionary<string, decimal>)loaded.Extra)["limit"]);

                // An item that holds a type from outside the allowed set is not built, and its file is moved aside.
                var foreign = new Profile { Id = Guid.NewGuid(), Name = "Foreign", Extra = new System.Xml.XmlException("stored") };
                // Saving still succeeds; only loading refuses the foreign type.
                Assert.True(warehouse.Save(foreign));
                Assert.False(warehouse.LoadById(foreign.Id, out _));
                Assert.True(File.Exists(Path.Combine(folder, "FailedToLoad", foreign.Id + "__Foreign.xml")));
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
#pragma warning restore CS0618

        [Fact]
        public void ReflectiveResolverRoundTripsARenamedContract()
        {
            // The resolver searches this test assembly, so it can map the "Tag" contract name back
            // to Tagged.
            var resolver = new ReflectiveDataContractResolver(typeof(WarehouseTests).Assembly);
            // The declared type is object, so the runtime type has to be written and read through
            // the resolver.
            var serializer = new DataContractSerializer(typeof(object), null, int.MaxValue, false, false, null, resolver);
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new Tagged());
            // The stream is rewound so reading starts at the written object.
            stream.Position = 0;
            Assert.IsType<Tagged>(serializer.ReadObject(stream));

            // A generic argument that reading would not find back by its name is refused when written.
            Assert.Throws<NotSupportedException>(() => serializer.WriteObject(new MemoryStream(), new Boxed<Uri>()));
        }

        /// <summary>
        /// The contract name differs from the class name, so reading must rely on the resolver to
        /// find the type.
        /// </summary>
        [DataContract(Name = "Tag")]
        public sealed class Tagged
        {
        }

        [DataContract(Name = "Box")]
        public sealed class Boxed<TValue>
        {
        }

        /// <summary>
        /// Profile is the stored item. Extra is typed as object so the tests can store both allowed
        /// and refused types in it.
        /// </summary>
        [DataContract]
        public sealed class Profile : IWarehouseable
        {
            [DataMember]
            public Guid Id { get; set; }

            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public decimal Limit { get; set; }

            [DataMember]
            public object Extra { get; set; }
        }

        /// <summary>
        /// Listener keeps event items in arrival order, so tests can compare whole sequences.
        /// </summary>
        private sealed class Listener
        {
            public List<Profile> Saved { get; } = new List<Profile>();

            public List<Profile> Deleted { get; } = new List<Profile>();

            public void OnSaved(object sender, WarehouseNotificationEventArgs<Profile> e) => Saved.Add(e.Item);

            public void OnDeleted(object sender, WarehouseNotificationEventArgs<Profile> e) => Deleted.Add(e.Item);
        }
    }
}
