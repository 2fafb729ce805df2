/*
 * Sets a result character image to a fixed height of 146 with width taken from an aspect ratio,
 * and keeps a walk frame count together with the time per frame as its reciprocal.
 */
using UnityEngine;

namespace SELLEREN.VrmCC
{
/// <summary>
/// ResultScroll用の画像コントローラ
/// </summary>
public class ResultCharacter : ResultImageBase
{
    private static readonly int DefaultSize = 146;
    private int _numWalkFrame;

    private float _walkFrameTime;

    public int NumWalkFrame
    {
        get => _numWalkFrame;
        set
        {
            _numWalkFrame = value;
            // For example, 8 frames give 0.125.
            _walkFrameTime = 1f / _numWalkFrame;
        }
    }

    /// <summary>
    /// キャラクター画像のサイズを設定 高さ・アスペクト比
    /// DefaultSizeは画像面の高さ依存だが、アスペクト比は画像毎に独自設定なので
    /// 一律でセットは出来ない。各画像に対する設定は個々のインスタンスのResultImageBaseから行う。
    /// </summary>
    public void SetSize(float aspect)
    {
        // An aspect of 0.5 gives 73x146.
        _image.rectTransform.sizeDelta = new Vector2(DefaultSize * aspect, DefaultSize);
    }
}
}
