/*
 * Builds one horizontal image strip per motion from camera renders. AddFrameTexture copies each
 * rendered frame into a new texture. SortTextures rotates the captured frames so that a chosen
 * frame comes first. CompositionTextures then lays the rotated frames side by side in one final
 * texture. Awake fills all three dictionaries with the names in Animations.Motions, and the query
 * methods report which stage a motion has reached; the stages must run in this order because each
 * one reads the lists the previous one filled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SELLEREN.VrmCC.Data
{
    public class RenderedTextures : MonoBehaviour
    {
        /// <summary>
        /// Captured frames for each motion, in the order AddFrameTexture was called.
        /// </summary>
        private Dictionary<string, List<Texture2D>> _frameTextures;
        /// <summary>
        /// Holds the same texture objects as the frame lists, reordered by SortTextures rather than
        /// copied.
        /// </summary>
        private Dictionary<string, List<Texture2D>> _sortedTextures;
        /// <summary>
        /// Composited strip for each motion; null means the motion is not composited yet, which
        /// IsComposite and CanComposite rely on.
        /// </summary>
        private Dictionary<string, Texture2D> _finalTextures;

        private void Awake()
        {
            _frameTextures = new Dictionary<string, List<Texture2D>>();
            _sortedTextures = new Dictionary<string, List<Texture2D>>();
            _finalTextures = new Dictionary<string, Texture2D>();

            // Every motion gets a key in all three dictionaries, so a name found in one can index
            // the others.
            foreach (var motion in Animations.Motions)
            {
                _frameTextures.Add(motion, new List<Texture2D>());
                _sortedTextures.Add(motion, new List<Texture2D>());
                _finalTextures.Add(motion, null);
            }
        }

        private void OnDestroy()
        {
            ClearFrameTextures();
            ClearSortedTextures();
            ClearFinalTextures();
        }

        private void ClearFrameTextures()
        {
            var textureLists = _frameTextures.Values;
            foreach (var textures in textureLists)
            {
                foreach (var tex in textures)
                {
                    Destroy(tex);
                }
                textures.Clear();
            }
            _frameTextures.Clear();
        }

        private void ClearSortedTextures()
        {
            var textureLists = _sortedTextures.Values;
            foreach (var textures in textureLists)
            {
                foreach (var tex in textures)
                {
                    Destroy(tex);
                }
                textures.Clear();
            }
            _sortedTextures.Clear();
        }

        private void ClearFinalTextures()
        {
            var textures = _finalTextures.Values;
            foreach (var tex in textures)
            {
                Destroy(tex);
            }
            _finalTextures.Clear();
        }

        public bool IsRendered(string motion)
        {
            if(!_finalTextures.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            // Checks the key in the final map but counts captured frames, which works because
            // Awake gives every map the same keys.
            return _frameTextures[motion].Count != 0;
        }

        public Texture2D SortedTexture(string motion, int index)
        {
            if(!_sortedTextures.ContainsKey(motion))
            {
                return null;
            }
            // An out-of-range index returns null instead of throwing, unlike the other accessors.
            if(index < 0 || index >= _sortedTextures[motion].Count)
            {
                return null;
            }
            return _sortedTextures[motion][index];
        }

        public Texture2D FinalTexture (string motion)
        {
            if(!_finalTextures.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return _finalTextures[motion];
        }

        public void AddFrameTexture(string motion, Camera renderCamera, int width, int height)
        {
            // Render draws into the camera's target texture, and making that texture active lets
            // ReadPixels copy a width-by-height block from its lower-left corner; Apply then
            // uploads the copy. An unknown motion throws from the dictionary indexer.
            renderCamera.Render();
            RenderTexture.active = renderCamera.targetTexture;
            _frameTextures[motion].Add(new Texture2D(width, height, TextureFormat.RGBA32, false));
            _frameTextures[motion][_frameTextures[motion].Count - 1].ReadPixels(new Rect(0, 0, width, height), 0, 0);
            _frameTextures[motion][_frameTextures[motion].Count - 1].Apply();
        }

        public void SortTextures(string motion, int startFrame)
        {
            if (!_sortedTextures.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            _sortedTextures[motion].Clear();
            // Rotates the frames so startFrame comes first: with four frames and startFrame 1, the
            // order becomes 1, 2, 3, 0. startFrame must be between 0 and the frame count, or the
            // indexing throws.
            for (int index = startFrame; index < _frameTextures[motion].Count; index++)
            {
                _sortedTextures[motion].Add(_frameTextures[motion][index]);
            }
            for(int index = 0; index < startFrame; index++)
            {
                _sortedTextures[motion].Add(_frameTextures[motion][index]);
            }
        }

        public bool IsComposite(string motion)
        {
            if(!_finalTextures.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            return _finalTextures[motion] != null;
        }

        public bool CanComposite(string motion)
        {
            if(!_finalTextures.ContainsKey(motion))
            {
                throw new System.Exception("Motion does not exist: " + motion);
            }
            // A motion that already has a strip reports false here, although CompositionTextures
            // itself would replace the strip.
            if(IsComposite(motion))
            {
                return false;
            }
            return _sortedTextures[motion].Count != 0;
        }

        public void CompositionTextures(string motion, int width, int height)
        {
            // Destroying and removing the old strip first lets this run again without a
            // duplicate-key error from Add.
            if (_finalTextures.ContainsKey(motion))
            {
                Destroy(_finalTextures[motion]);
                _finalTextures.Remove(motion);
            }

            int numFrame = _sortedTextures[motion].Count;
            // The strip is numFrame frames wide: eight 48 by 48 frames give a 384 by 48 texture,
            // with frame i starting at x = 48 * i. Each sorted texture must hold exactly width
            // times height pixels for SetPixels32.
            _finalTextures.Add(motion, new Texture2D(width * numFrame, height, TextureFormat.RGBA32, false));
            for(int index = 0; index < numFrame; index++)
            {
                _finalTextures[motion].SetPixels32(width * index, 0, width, height, _sortedTextures[motion][index].GetPixels32());
            }
            _finalTextures[motion].Apply();
        }
    }
}
