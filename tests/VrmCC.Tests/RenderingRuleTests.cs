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
            Assert.Throws<Exception>(() => textures.IsRendered("jump"));
            Assert.False(textures.CanComposite("down"));

            textures.SortTextures("down", 2);
            for (var k = 0; k < 6; k++)
            {
                Assert.Equal(51 * ((k + 2) % 6), textures.SortedTexture("down", k).GetPixels32()[0].r);
            }
            Assert.Null(textures.SortedTexture("down", 6));
            Assert.Null(textures.SortedTexture("down", -1));

            Assert.True(textures.CanComposite("down"));
            Assert.False(textures.CanComposite("up"));
            textures.CompositionTextures("down", 4, 2);
            var sheet = textures.FinalTexture("down");
            Assert.Equal(24, sheet.width);
            Assert.Equal(2, sheet.height);
            var pixels = sheet.GetPixels32();
            for (var x = 0; x < 24; x++)
            {
                Assert.Equal(51 * ((x / 4 + 2) % 6), pixels[x].r);
                Assert.Equal(51 * ((x / 4 + 2) % 6), pixels[24 + x].r);
            }
            Assert.True(textures.IsComposite("down"));
            Assert.False(textures.CanComposite("down"));
        }
    }

    public class CaughtCameraTests : IDisposable
    {
        private readonly Camera _camera;
        private readonly CaughtCamera _fit;
        private readonly Bounds _box;
        private readonly float _tan;

        public CaughtCameraTests()
        {
            Lab.Reset();
            _camera = Lab.Add<Camera>();
            _fit = _camera.gameObject.AddComponent<CaughtCamera>();
            _box = new Bounds();
            _box.SetMinMax(new Vector3(-0.6f, 0, -0.2f), new Vector3(0.6f, 2, 0.2f));
            _tan = Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public void Dispose() => Lab.Reset();

        private void Fit(string direction, float aspect)
        {
            Build.Set(_fit, "directionType", direction);
            _fit.Fit(_box, aspect);
        }

        [Fact]
        public void Fit_TakesTheDistanceFromTheLargerOfHeightTimesAspectAndWidth()
        {
            Fit("down", 1.5f);      // 1 * 1.5 > 0.6: the height decides
            Lab.Near(new Vector3(0, 1, 1 / _tan), _camera.transform.position);
            Fit("down", 0.5f);      // 0.5 < 0.6: the width decides
            Lab.Near(new Vector3(0, 1, 0.6f / _tan), _camera.transform.position);
            Fit("up", 1.5f);
            Lab.Near(new Vector3(0, 1, -1 / _tan), _camera.transform.position);
            Fit("left", 0.1f);      // the side views measure depth: 0.1 < 0.2
            Lab.Near(new Vector3(-0.2f / _tan, 1, 0), _camera.transform.position);
            Fit("right", 1.5f);
            Lab.Near(new Vector3(1 / _tan, 1, 0), _camera.transform.position);
            Fit("", 1.5f);          // an unknown direction leaves the camera
            Lab.Near(new Vector3(1 / _tan, 1, 0), _camera.transform.position);
        }

        [Fact]
        public void Fit_MeasuresTheBoxInAPitchedCamerasViewPlane()
        {
            // Looking 30 degrees down at the model's front: the box is 1*cos30 + 0.2*sin30 high.
            _camera.transform.rotation = Quaternion.Euler(30, 180, 0);
            Fit("down", 1.5f);
            var d = (Mathf.Cos(Mathf.PI / 6) + 0.2f * 0.5f) / _tan;
            Lab.Near(new Vector3(0, 1 + d * 0.5f, d * Mathf.Cos(Mathf.PI / 6)), _camera.transform.position);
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
                Build.Set(renderer, field + "Camera", Lab.Add<Camera>(field));
            }
            Engine.Step();

            var front = renderer.RenderCamera("down").transform;
            front.position = new Vector3(1.00001f, 2, 3);
            front.rotation = Quaternion.Euler(10, 20, 0);
            Assert.False(renderer.SetCameraPositionAndRotation("down", new Vector3(1.00004f, 2, 2.99996f), Quaternion.Euler(10.00004f, 20, 0)));
            Assert.Equal(1.00001f, front.position.x);

            Assert.True(renderer.SetCameraPositionAndRotation("down", new Vector3(1.0002f, 2, 3), Quaternion.Euler(10, 20, 0)));
            Assert.Equal(1.0002f, front.position.x, 5);
            Assert.True(renderer.SetCameraPositionAndRotation("down", new Vector3(1.0002f, 2, 3), Quaternion.Euler(15, 20, 0)));
            Lab.Near(Quaternion.Euler(15, 20, 0) * Vector3.forward, front.rotation * Vector3.forward);
            Assert.Same(renderer.RenderCamera("advance"), renderer.RenderCamera("dead"));
        }
    }

    public class PreviewCameraControllerTests : IDisposable
    {
        public PreviewCameraControllerTests() => Lab.Reset();

        public void Dispose() => Lab.Reset();

        [Fact]
        public void Attitude_RoundTripsThroughThePreviewCamera()
        {
            var rig = new GameObject("rig");
            rig.transform.position = new Vector3(0, 0.8f, 0);
            rig.transform.rotation = Quaternion.Euler(0, 30, 0);
            var preview = Lab.Add<Camera>("preview");
            preview.transform.SetParent(rig.transform);
            preview.gameObject.AddComponent<RokuroCamera>();
            var controller = Lab.Add<PreviewCameraController>();
            Build.Set(controller, "previewCamera", preview);

            // A render camera 2 away from the orbit centre, pitched up 10 degrees (euler x 350).
            var render = Lab.Add<Camera>("render").transform;
            render.rotation = Quaternion.Euler(350, 200, 0);
            render.position = render.rotation * new Vector3(0.1f, 0.2f, -2) + new Vector3(0, 0.8f, 0);

            controller.SetPreviewCameraAngle(render.GetComponent<Camera>());
            var attitude = preview.GetComponent<RokuroCamera>().Attitude();
            Assert.Equal(-10, attitude.pitch, 3);
            Assert.Equal(230, attitude.yaw, 3);
            Assert.Equal(2 / 0.75f, attitude.distance, 3);
            Assert.Equal(-0.1f, attitude.shiftX, 3);

            var (position, rotation) = controller.CameraPositionAndRotation();
            Lab.Near(render.position, position);
            Lab.Near(render.rotation * Vector3.forward, rotation * Vector3.forward);
        }
    }
}
