/*
 * Unit tests for three rendering parts, each on a freshly reset lab. RenderedTextures collects
 * frames captured from a camera, rotates them to a start frame and joins them into one sheet.
 * CaughtCamera places a camera so that a bounds box fits its view. VRMRenderer moves a render
 * camera only when the new pose differs at four decimals.
 */
using System;
using SELLEREN.VrmCC.Data;
using UnityEngine;
using SELLEREN.VrmCC.Player;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    public class RenderedTexturesTests : IDisposable
    {
        public RenderedTexturesTests() => Lab.Reset();

        public void Dispose() => Lab.Reset();

        [Fact]
        public void Frames_AreRotatedToTheStartFrameAndJoinedSideBySide()
        {
            var textures = Lab.Add<RenderedTextures>();
            var camera = Lab.Add<Camera>();
            camera.targetTexture = new RenderTexture(4, 2, 0);
            for (var i = 0; i < 6; i++)
            {
                // The stand-in renderer clears to the background: frame i is red 51 * i.
                camera.backgroundColor = new Color(i * 0.2f, 0, 0, 1);
                textures.AddFrameTexture("down", camera, 4, 2);
            }

            Assert.True(textures.IsRendered("down"));
            Assert.False(textures.IsRendered("up"));
            // An unknown motion name throws rather than returning false.
            Assert.Throws<Exception>(() => textures.IsRendered("jump"));
            // Captured frames cannot be composited until they have been sorted.
            Assert.False(textures.CanComposite("down"));

            textures.SortTextures("down", 2);
            for (var k = 0; k < 6; k++)
            {
                // Sorting from start 2 rotates the frames: slot k holds frame (k + 2) % 6. For
                // example, slot 4 holds frame 0, whose red is 0.
                Assert.Equal(51 * ((k + 2) % 6), textures.SortedTexture("down", k).GetPixels32()[0].r);
            }
            // Slots outside 0 to 5 give null rather than throwing.
            Assert.Null(textures.SortedTexture("down", 6));
            Assert.Null(textures.SortedTexture("down", -1));

            Assert.True(textures.CanComposite("down"));
            Assert.False(textures.CanComposite("up"));
            textures.CompositionTextures("down", 4, 2);
            var sheet = textures.FinalTexture("down");
            // Six 4-wide frames joined side by side make a 24 by 2 sheet. Column x comes from slot
            // x / 4; for example, x = 9 is slot 2, which holds frame 4 with red 204. Both rows
            // must match.
            Assert.Equal(24, sheet.width);
            Assert.Equal(2, sheet.height);
            var pixels = sheet.GetPixels32();
            for (var x = 0; x < 24; x++)
            {
                Assert.Equal(51 * ((x / 4 + 2) % 6), pixels[x].r);
                Assert.Equal(51 * ((x / 4 + 2) % 6), pixels[24 + x].r);
            }
            Assert.True(textures.IsComposite("down"));
            // Once the sheet is composited, CanComposite turns false.
            Assert.False(textures.CanComposite("down"));
        }
    }

    public class CaughtCameraTests : IDisposable
    {
        // The program's render cameras: field of view 20 (a size is seen whole at size / tan 10°), pitched 10° down.
        private static readonly float S = MathF.Sin(MathF.PI / 18), C = MathF.Cos(MathF.PI / 18), T = S / C;
        private readonly Camera _camera;
        private readonly CaughtCamera _fit;
        /// <summary>
        /// The box is 1.2 wide, 2 high and 0.4 deep, with its centre at height 1.
        /// </summary>
        private readonly Bounds _box;

        public CaughtCameraTests()
        {
            Lab.Reset();
            _camera = Build.Set(Lab.Add<Camera>(), "fieldOfView", 20f);
            _fit = _camera.gameObject.AddComponent<CaughtCamera>();
            _box = new Bounds();
            _box.SetMinMax(new Vector3(-0.6f, 0, -0.2f), new Vector3(0.6f, 2, 0.2f));
        }

        public void Dispose() => Lab.Reset();

        // Fits the camera turned to yaw; expects it d back along its pitched view from the box's middle, on side (x, z).
        private void Fit(string direction, float yaw, float aspect, float d, float x, float z)
        {
            // The expected position steps back d along the pitched view from the centre. That adds
            // d·sin10 above height 1 and d·cos10 horizontally toward side (x, z).
            _camera.transform.rotation = Quaternion.Euler(10, yaw, 0);
            Build.Set(_fit, "directionType", direction);
            _fit.Fit(_box, aspect);
            Lab.Near(new Vector3(x * d * C, 1 + d * S, z * d * C), _camera.transform.position);
        }

        [Fact]
        public void Fit_TakesTheDistanceFromTheLargerOfHeightTimesAspectAndWidth()
        {
            // Pitched 10 degrees, the box is 1*cos10 + 0.2*sin10 high from the front, 1*cos10 + 0.6*sin10 from the side.
            Fit("down", 180, 1.5f, (C + 0.2f * S) / T, 0, 1);      // 1.02 * 1.5 > 0.6: the height decides
            Fit("down", 180, 0.5f, 0.6f / 0.5f / T, 0, 1);           // 1.02 * 0.5 < 0.6: the width over the aspect decides
            Fit("up", 0, 1.5f, (C + 0.2f * S) / T, 0, -1);
            Fit("left", 90, 0.1f, 0.2f / 0.1f / T, -1, 0);           // the side views measure depth: 1.09 * 0.1 < 0.2
            Fit("right", 270, 1.5f, (C + 0.6f * S) / T, 1, 0);
            Fit("", 0, 1.5f, (C + 0.6f * S) / T, 1, 0);              // an unknown direction leaves the camera
        }
    }

    public class VRMRendererTests : IDisposable
    {
        public VRMRendererTests() => Lab.Reset();

        public void Dispose() => Lab.Reset();

        [Fact]
        public void SetCameraPositionAndRotation_ComparesAtFourDecimals()
        {
            var renderer = Lab.Add<VRMRenderer>();
            foreach (var field in new[] { "front", "back", "left", "right", "fieldDamage", "sideView", "face", "picture" })
            {
                // All eight camera fields are filled before the single engine step, and
                // RenderCamera("down") then resolves to the front camera.
                Build.Set(renderer, field + "Camera", Lab.Add<Camera>(field));
            }
            Engine.Step();

            var front = renderer.RenderCamera("down").transform;
            front.position = new Vector3(1.00001f, 2, 3);
            front.rotation = Quaternion.Euler(10, 20, 0);
            // Shifts of 0.00003 in x and z and 0.00004 degrees of pitch vanish at four decimals.
            // The call therefore returns false and the camera stays where it was.
            Assert.False(renderer.SetCameraPositionAndRotation("down", new Vector3(1.00004f, 2, 2.99996f), Quaternion.Euler(10.00004f, 20, 0)));
            Assert.Equal(1.00001f, front.position.x);

            // A change of 0.0002 shows at the fourth decimal, so the camera moves and the call
            // returns true. A 5-degree pitch change on its own also counts.
            Assert.True(renderer.SetCameraPositionAndRotation("down", new Vector3(1.0002f, 2, 3), Quaternion.Euler(10, 20, 0)));
            Assert.Equal(1.0002f, front.position.x, 5);
            Assert.True(renderer.SetCameraPositionAndRotation("down", new Vector3(1.0002f, 2, 3), Quaternion.Euler(15, 20, 0)));
            Lab.Near(Quaternion.Euler(15, 20, 0) * Vector3.forward, front.rotation * Vector3.forward);
        }
    }
}
