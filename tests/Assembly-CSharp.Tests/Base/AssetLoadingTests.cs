/*
 * Checks that assets load from the file system, from Resources, from StreamingAssets and from a
 * local web server. It also checks that failed loads report their status and that a compound
 * entity loads its recipe before its data. File-system and Resources loads are finished when
 * AssetFactory.Create returns. A web asset stays at zero progress until RequestOperator schedules
 * it, and EngineHost then runs the engine until a status arrives. LoopbackServer answers every
 * request with one fixed body, or with 404 when it has none, and records each requested path so a
 * test can see what was fetched and in what order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LEGO.Base;
using LEGO.Base.Assets;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests.Base
{
    public class AssetLoadingTests : EngineTest
    {
        /// <summary>
        /// Schedules the entity and runs the engine until its callback gives a status. If no status
        /// arrives within the given seconds, the result stays None, so any assertion that expects
        /// Complete or a failure fails.
        /// </summary>
        private static EntityStatus Load(Entity entity, float seconds = 60f)
        {
            var result = EntityStatus.None;
            RequestOperator.Instance.ScheduleSingle(entity, (status, caller) => result = status);
            EngineHost.RunUntil(() => result != EntityStatus.None, seconds);
            return result;
        }

        [Fact]
        public void LoadsFromFilesResourcesStreamingAssetsAndTheWeb()
        {
            var file = (XmlAsset)AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = "SKUs", ID = "10001/10001.xml" }, LoadMethod.FILESYSTEM);
            // A FILESYSTEM load is complete as soon as Create returns, with no scheduling and no
            // engine run.
            Assert.True(file.IsComplete());
            Assert.Contains("<model name=\"House\"", file.XmlText);

            var resource = (XmlAsset)AssetFactory<XmlLoader>.Create(new AssetArgs { ID = "Text/DBIXVersion.txt" }, LoadMethod.RESOURCES);
            Assert.Equal("3.0", resource.XmlText);

            // StreamingAssets is read under Application.dataPath. The test therefore points
            // dataPath at a fresh temp folder holding StreamingAssets/Text/a.xml, and puts the
            // real path back in finally even when the assertion fails.
            var dataPath = Application.dataPath;
            var temp = Path.Combine(Path.GetTempPath(), "dbix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(temp, "StreamingAssets", "Text"));
            File.WriteAllText(Path.Combine(temp, "StreamingAssets", "Text", "a.xml"), "<a/>");
            try
            {
                Application.dataPath = temp;
                var streamed = (XmlAsset)AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = "Text", ID = "a.xml" }, LoadMethod.STREAMING_ASSETS);
                Assert.Equal("<a/>", streamed.XmlText);
            }
            finally
            {
                Application.dataPath = dataPath;
            }

            using (var server = new LoopbackServer("<hello/>"))
            {
                var web = (XmlAsset)AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = server.Url, ID = "greeting" });
                // Creating a web asset makes no request on its own; progress reads 0 until the
                // scheduled load completes and 1 afterwards.
                Assert.Equal(0f, web.Progress());
                Assert.Equal(EntityStatus.Complete, Load(web));
                Assert.Equal("<hello/>", web.XmlText);
                Assert.Equal(1f, web.Progress());
                // The request path is the ID appended to the base URL, and it is fetched exactly
                // once.
                Assert.Equal("/greeting", server.Paths.Single());
            }
        }

        [Fact]
        public void FailedLoadsReportTheirFailure()
        {
            using (var server = new LoopbackServer(null))
            {
                var missing = AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = server.Url, ID = "none" });
                // The server's 404 ends as a network failure.
                Assert.Equal(EntityStatus.FailedNetwork, Load(missing));
            }

            // A file: URI to a name that doesn't exist goes through the scheduled load as well and
            // ends as FailedNetwork rather than throwing.
            var missingFile = AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = new Uri(Path.GetTempPath()).AbsoluteUri, ID = Guid.NewGuid().ToString("N") });
            Assert.Equal(EntityStatus.FailedNetwork, Load(missingFile));
            Assert.True(missingFile.IsFailed());

            // Under FILESYSTEM, a missing file throws from Create itself instead.
            Assert.Throws<FileNotFoundException>(() => AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = "SKUs", ID = "none.xml" }, LoadMethod.FILESYSTEM));
        }

        /// <summary>Reads a list of file names, then loads each of them from the web.</summary>
        private class FileListEntity : CompoundEntity
        {
            private readonly string _url;
            public List<string> Names = new List<string>();

            public FileListEntity(string url) : base(true) { _url = url; }

            protected override void PopulateBaseEntities()
            {
                _baseEntities = new[] { AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = _url, ID = "list" }) };
            }

            protected override void ReadRecipe()
            {
                // Runs after the recipe asset has loaded. The body "a,b" yields the names a and b,
                // one data entity each.
                Names = ((XmlAsset)_baseEntities[0]).XmlText.Split(',').ToList();
            }

            protected override void PopulateDataEntities()
            {
                _dataEntities = Names.Select(n => AssetFactory<XmlLoader>.Create(new AssetArgs { baseUrl = _url, ID = n })).ToArray();
            }

            /// <summary>
            /// Only the data entities count toward progress, so the recipe download adds nothing;
            /// before loading, the test expects 0.
            /// </summary>
            public override float Progress() => RequestOperator.GetNormalizedEntityProgress(_dataEntities);
        }

        [Fact]
        public void ACompoundEntityLoadsItsRecipeThenItsData()
        {
            using (var server = new LoopbackServer("a,b"))
            {
                var compound = new FileListEntity(server.Url);
                Assert.Equal(0f, compound.Progress());

                Assert.Equal(EntityStatus.Complete, Load(compound));

                Assert.Equal(new[] { "a", "b" }, compound.Names);
                // The recipe comes first; its data entities load side by side.
                Assert.Equal("/list", server.Paths[0]);
                // The two data requests may reach the server in either order, so they are sorted
                // before comparing.
                Assert.Equal(new[] { "/a", "/b" }, server.Paths.Skip(1).OrderBy(p => p));
                // Three sub-entities: the recipe and the two data assets.
                Assert.Equal(3, compound.GetAllSubEntities().Count);
                Assert.Equal(1f, compound.Progress());
            }
        }

        [Fact]
        public void ACompoundEntityStopsWhenItsRecipeFails()
        {
            using (var server = new LoopbackServer(null))
            {
                var compound = new FileListEntity(server.Url);

                var status = Load(compound);

                // The reported status carries the Init flag together with the failure.
                Assert.Equal(EntityStatus.Init | EntityStatus.FailedNetwork, status);
                Assert.True(compound.IsFailedNetwork());
                Assert.False(compound.IsInit());
                // The data step never ran, so there are no data entities.
                Assert.Null(compound.GetDataEntities());
            }
        }
    }

    /// <summary>A web server on this machine that answers every path with one body, or 404 when it has none.</summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _body;
        public readonly List<string> Paths = new List<string>();
        public readonly string Url;

        public LoopbackServer(string body)
        {
            _body = body;
            // Random.Next excludes its upper bound, so the port falls between 20000 and 39999. The
            // URL ends with a slash because HttpListener prefixes must, and so that IDs append as
            // paths.
            var port = new Random().Next(20000, 40000);
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // Serving runs on the thread pool, one request at a time, until the listener stops.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Stopping the listener makes the pending GetContextAsync throw, and that ends the
                // loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Paths is filled from the serving thread, hence the lock.
                lock (Paths) Paths.Add(context.Request.Url.AbsolutePath);
                // The status is set before any body bytes are written. A null body gives 404 with
                // an empty body.
                context.Response.StatusCode = _body == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(_body ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Close sends the response and ends this request.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends Serve's loop.
            _listener.Stop();
        }
    }
}
