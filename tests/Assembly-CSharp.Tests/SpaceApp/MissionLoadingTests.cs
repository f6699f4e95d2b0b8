/*
 * Loads a mission from a description held in JSON and checks what the mission's data holder builds
 * from it. Images are PNG files written under the test's folder and reached through file URIs.
 * Video ids are looked up on a loopback server, which answers every request with one stream
 * description. One listener on the done message records whether everything was in place at the
 * moment that message came, and how often it came.
 */
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp.Tests.Base;
using Newtonsoft.Json;
using SpaceApp.Models;
using SpaceApp.Network;
using UnityEngine;
using Xunit;

namespace AssemblyCSharp.Tests.Space
{
    public class MissionLoadingTests : EngineTest
    {
        /// <summary>A PNG file of the given size; the sizes tell the images apart.</summary>
        private string Png(string name, int size)
        {
            // The folder may not exist yet, so it is created before the first file is written.
            Directory.CreateDirectory(PersistentPath);
            var path = Path.Combine(PersistentPath, name + ".png");
            File.WriteAllBytes(path, new Texture2D(size, size).EncodeToPNG());
            // A file URI lets the loader fetch the image the same way it would a remote URL.
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void AnActiveMissionLoadsItsImagesVideosAndStepsThenSaysSo()
        {
            // Mission 0 is active and mission 1 is not; both are given the same detail below.
            var missions = JsonConvert.DeserializeObject<Missions>("{\"missions\":[{\"index\":0,\"active\":true},{\"index\":1,\"active\":false}]}");
            // Seven screens: a video, an image, an image with text, a camera true and a camera
            // false, then two badge screens.
            var detail = JsonConvert.DeserializeObject<MissionDetail>(@"{
                ""intro"": { ""title"": ""To the Moon"", ""image"": """ + Png("preview", 4) + @""", ""badge"": """ + Png("badge", 8) + @""" },
                ""screens"": [
                    { ""video"": { ""videoid"": ""launch 1"" } },
                    { ""image"": { ""url"": """ + Png("plain", 16) + @""", ""x"": 1, ""y"": 2, ""height"": 120.7 }, ""nextbutton"": { ""x"": 5, ""y"": 6, ""arrow"": true } },
                    { ""image"": { ""url"": """ + Png("texted", 20) + @""", ""x"": 3, ""y"": 4, ""height"": 80 }, ""text"": { ""content"": ""Lift off"", ""width"": 200 }, ""nextbutton"": { ""x"": 7, ""y"": 8 } },
                    { ""camera"": true },
                    { ""camera"": false },
                    { ""image"": { ""url"": """ + Png("reward", 24) + @""", ""x"": 9, ""y"": 10 }, ""text"": { ""content"": ""Well done"" }, ""badge"": { ""x"": 11, ""y"": 12 } },
                    { ""image"": { ""url"": """ + Png("second", 28) + @""", ""x"": 13, ""y"": 14 }, ""text"": { ""content"": ""Again"" }, ""badge"": { ""x"": 15, ""y"": 16 } }
                ]
            }");
            var done = 0;
            var allLoadedWhenDone = false;
            Action<int> onDone = index =>
            {
                var m = MissionDataHolder.GetMission(index);
                // Checked inside the handler, so the test sees the state when the message is sent,
                // not later.
                allLoadedWhenDone = m.preview != null && m.reward != null && m.videos.All(v => v != null)
                    && m.imagesWithoutText.Concat(m.imageWithText).All(s => s != null);
                done++;
            };
            // The listener is removed in finally, so it does not outlive the test and count
            // messages from later ones.
            Messenger<int>.AddListener("msgDoneLoadingMission", onDone);
            try
            {
                // The server gives the same reply to every path and records each path requested.
                using (var server = new LoopbackServer("{\"length\":42,\"Url\":\"http://video.example/a.mp4\",\"Url_WebM\":\"http://video.example/a.webm\"}"))
                {
                    // The video id lookup is sent to the loopback server in place of the real
                    // media player.
                    WebRequests.MediaPlayerUrl = server.Url + "mediaplayer/";

                    MissionDataHolder.InitializeMissions(missions);
                    MissionDataHolder.SetMission(0, detail);
                    MissionDataHolder.SetMission(1, detail);

                    // Nothing is done yet when the calls return; the message comes only after the
                    // loads finish.
                    Assert.Equal(0, done);
                    Assert.True(EngineHost.RunUntil(() => done > 0, 10f));
                    // The extra half second gives a second, unwanted message time to arrive before
                    // the count is checked.
                    EngineHost.Run(0.5f);
                    // One lookup only, with the space in the id escaped as %20; the inactive
                    // mission made no request.
                    Assert.Equal(new[] { "/mediaplayer/launch%201" }, server.Paths);
                }
            }
            finally
            {
                Messenger<int>.RemoveListener("msgDoneLoadingMission", onDone);
            }

            Assert.Equal(1, done);
            Assert.True(allLoadedWhenDone);
            Assert.True(MissionDataHolder.IsMissionActive(0));
            Assert.False(MissionDataHolder.IsMissionActive(1));
            var mission = MissionDataHolder.GetMission(0);
            Assert.Equal("To the Moon", mission.title);
            // camera true gives TAKE_PHOTO, camera false gives PHOTO_PREVIEW, and each badge
            // screen gives BADGE.
            Assert.Equal(new[] { StepType.VIDEO, StepType.IMAGE_NO_TEXT, StepType.IMAGE_WITH_TEXT, StepType.TAKE_PHOTO, StepType.PHOTO_PREVIEW, StepType.BADGE, StepType.BADGE }, mission.steps);
            Assert.Equal(4, mission.preview.texture.width);
            Assert.Equal(8, mission.reward.texture.width);
            // The WebM address from the reply is kept, not the plain Url.
            Assert.Equal(new[] { "http://video.example/a.webm" }, mission.videos);
            Assert.Equal(new[] { 16 }, mission.imagesWithoutText.Select(s => s.texture.width));
            // Screens with text or a badge go to imageWithText (20, 24, 28); only the plain image
            // goes to imagesWithoutText (16).
            Assert.Equal(new[] { 20, 24, 28 }, mission.imageWithText.Select(s => s.texture.width));
            Assert.Equal(new[] { "Lift off", "Well done", "Again" }, mission.textsOnImages.Select(t => t.content));
            // One coordinate per image screen, in screen order, whether or not it has text.
            Assert.Equal(new[] { new Vector2(1, 2), new Vector2(3, 4), new Vector2(9, 10), new Vector2(13, 14) }, mission.backgroundImageCoords);
            // Only the two screens that give a height appear, and 120.7 comes out as 120, so the
            // fraction is cut off, not rounded to 121.
            Assert.Equal(new[] { 120, 80 }, mission.backgroundImageHeights);
            // The two next buttons (x 5 and 7) are followed by the two badges' positions (x 11 and
            // 15) in the same list.
            Assert.Equal(new[] { 5f, 7f, 11f, 15f }, mission.nextButtonPositions.Select(p => p.x));
            // The badge is kept on disk under the mission's number, counted from 1.
            Assert.Equal(File.ReadAllBytes(new Uri(detail.intro.badge).LocalPath), File.ReadAllBytes(Path.Combine(PersistentPath, "mission_1_badge.png")));
        }
    }
}
