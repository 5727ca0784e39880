/*
 * Drives the backdrop effect that follows page navigation. When the UI manager reports a page
 * change, pages implementing IBgEffect get a category tint, a shifted camera, particles and a
 * per-partner or per-event tone on the background material. Every other page tweens all of it back
 * to neutral. Show and Hide each kill a still-playing sequence before building a new one, so one
 * transition at a time drives the shared renderer, material and camera. BGToneSet picks a row of
 * _mulColorSet and tweens the mulRed, mulGreen and mulBlue shader colors through the cached-ID
 * properties at the end.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 背景エフェクト.
/// </summary>
public class BgEffectParts : SingletonMonoBehaviour<BgEffectParts>
{
    /// <summary>
    /// 背景色.
    /// </summary>
    public enum ColorCategory
    {
        Pink,
        Red,
        Green,
        LightGreen,
        Blue,
        Yellow,
    }

    /// <summary>
    /// Length in seconds of every tween that Show, Hide and BGToneSet build, so all parts of a
    /// transition finish together.
    /// </summary>
    private const float TWEEN_DURATION = 0.5f;

    /// <summary>
    /// Background renderer whose color is tweened and whose material carries the mulRed, mulGreen
    /// and mulBlue properties.
    /// </summary>
    [SerializeField]
    public SpriteRenderer _bg;
    [SerializeField]
    private ParticleSystem _digitalParticle;
    /// <summary>
    /// Overlay material whose main color receives the bottom color from GetBgColor; Hide fades it
    /// to fully transparent black.
    /// </summary>
    [SerializeField]
    private Material _bgEffectMaterial;
    /// <summary>
    /// _normal and _shop are toggled together in OnPageChanged, so exactly one of them is active
    /// after any page change.
    /// </summary>
    [SerializeField]
    private GameObject _normal;
    [SerializeField]
    private GameObject _shop;

    /// <summary>
    /// Last sequence built by Show or Hide, kept so the next transition can kill it if it is still
    /// playing.
    /// </summary>
    private Sequence _seqCache;

    public const int PARTNER_JUN_COLOR_NUMBER = 6;
    public const int PARTNER_DOCTOR_COLOR_NUMBER = 7;

    private const string MUL_RED = "mulRed";
    private const string MUL_GREEN = "mulGreen";
    private const string MUL_BLUE = "mulBlue";

    /// <summary>
    /// Rows of three tone colors, one each for mulRed, mulGreen and mulBlue. There are 21 rows, so
    /// any row index must be 0 to 20 or the lookup throws IndexOutOfRangeException. Row 0 holds
    /// pure red, green and blue and is the row Hide asks for. Rows 4 to 7 are fixed for the four
    /// event town types, and other rows are reached as partner ID plus 7.
    /// </summary>
    public static Color[,] _mulColorSet =
    {
		{new Color (1.0f, 0.0f, 0.0f, 1.0f), new Color (0f, 1.0f, 0.0f, 1.0f), new Color (0.0f, 0.0f, 1.0f, 1.0f)},
		{new Color (0.3f, 0.6f, 0.2f, 1.0f), new Color (0.3f, 0.6f, 0.2f, 1.0f), new Color (0.3f, 0.6f, 0.2f, 1.0f)},

		{new Color (0.39f, 0.77f, 0.19f, 1.0f), new Color (0.35f, 0.68f, 0.16f, 1.0f), new Color (0.27f, 0.53f, 0.13f, 1.0f)},
		{new Color (0.15f, 0.30f, 0.1f, 1.0f), new Color (0.15f, 0.3f, 0.1f, 1.0f), new Color (0.15f, 0.3f, 0.1f, 1.0f)},
		{new Color (0.15f, 0.30f, 0.1f, 1.0f), new Color (0.15f, 0.3f, 0.1f, 1.0f), new Color (0.5f, 0.4f, 0.2f, 1.0f)},
		{new Color (0.30f, 0.3f, 0.2f, 1.0f), new Color (0.1f, 0.1f, 0.2f, 1.0f), new Color (0.5f, 0.5f, 0.4f, 1.0f)},
		{new Color (0.0f, 0.0f, 0.0f, 1.0f), new Color (0.1f, 0.1f, 0.1f, 1.0f), new Color (0.2f, 0.3f, 0.1f, 1.0f)},
		{new Color (0.6f, 0.4f, 0.2f, 1.0f), new Color (0.3f, 0.3f, 0.3f, 1.0f), new Color (0.4f, 0.3f, 0.3f, 1.0f)},
		{new Color (0.2f, 0.2f, 0.1f, 1.0f), new Color (0.2f, 0.6f, 0.2f, 1.0f), new Color (0.2f, 0.2f, 0.8f, 1.0f)},
		{new Color (0.4f, 0.2f, 0.15f, 1.0f), new Color (0.2f, 0.2f, 0.15f, 1.0f), new Color (0.2f, 0.2f, 0.7f, 1.0f)},
		{new Color (0.6f, 0.6f, 0.1f, 1.0f), new Color (0.3f, 0.6f, 0.1f, 1.0f), new Color (0.1f, 0.1f, 0.1f, 1.0f)},
		{new Color (0.7f, 0.4f, 0.2f, 1.0f), new Color (0.2f, 0.2f, 0.2f, 1.0f), new Color (0.1f, 0.1f, 0.2f, 1.0f)},
		{new Color (0.2f, 0.2f, 0.2f, 1.0f), new Color (0.2f, 0.2f, 0.2f, 1.0f), new Color (0.2f, 0.2f, 0.6f, 1.0f)},
		{new Color (0.2f, 0.2f, 0.1f, 1.0f), new Color (0.2f, 0.6f, 0.2f, 1.0f), new Color (0.2f, 0.2f, 0.8f, 1.0f)},
		{new Color (0.7f, 0.3f, 0.2f, 1.0f), new Color (0.4f, 0.3f, 0.2f, 1.0f), new Color (0.6f, 0.3f, 0.2f, 1.0f)},
		{new Color (0.0f, 0.0f, 0.9f, 1.0f), new Color (0.0f, 0f, 0.8f, 1.0f), new Color (0.0f, 0.0f, 0.8f, 1.0f)},
		{new Color (0.7f, 0.4f, 0.3f, 1.0f), new Color (0.4f, 0.3f, 0.2f, 1.0f), new Color (0.6f, 0.3f, 0.2f, 1.0f)},
		{new Color (0.0f, 0.0f, 1.0f, 1.0f), new Color (0.0f, 0f, 1.0f, 1.0f), new Color (0.0f, 0.0f, 1.0f, 1.0f)},
		{new Color (1.0f, 0.0f, 0.0f, 1.0f), new Color (0.0f, 1.0f, 0.0f, 1.0f), new Color (0.0f, 0.0f, 1.0f, 1.0f)},
		{new Color (1.0f, 0.0f, 0.0f, 1.0f), new Color (0.0f, 1.0f, 0.0f, 1.0f), new Color (0.0f, 0.0f, 1.0f, 1.0f)},
		{new Color (1.0f, 0.0f, 0.0f, 1.0f), new Color (0.0f, 1.0f, 0.0f, 1.0f), new Color (0.0f, 0.0f, 1.0f, 1.0f)}
    };

    //シャドウカラー
    public static Color32[] _shwdowColor =
    {           
        new Color32(0,192,255,255),

        new Color32(0,192,255,255),
        new Color32(0x99,0x45,0xF2,255),
        new Color32(0xff,0xff,0x21,255),

        new Color32(0xff,0x4e,0x0d,255),
        new Color32(0x60,0x4a,0xe1,255),
        new Color32(0,192,255,255),
        new Color32(0xff,0x42,0xa2,255),

        new Color32(0x66,0x0D,0x12,255),
        new Color32(0xff,0xe5,0xff,255),
        new Color32(0x66,0x99,0x99,255),

        new Color32(0,192,255,255),
        new Color32(0,192,255,255),
        new Color32(0,192,255,255),
    };

    public static Color32[] _eventShwdowColor =
    {
        new Color32(0xff,0xff,0x00,255),
        new Color32(0xff,0xc3,0x00,255),
        new Color32(0xff,0xf8,0x2f,255),
        new Color32(0xe0,0x4b,0x44,255),
    };

    /// <summary>
    /// Shader property IDs for the three tone colors, looked up lazily, with -1 marking an ID not
    /// yet fetched. They are static, so one lookup serves every instance.
    /// </summary>
    static int _mulredid = -1;
    static int _mulgreenid = -1;
    static int _mulblueid = -1;


    /// <summary>
    /// Registers the handler; nothing below runs until the UI manager raises pageChanged.
    /// </summary>
    private void Start()
    {
        SingletonMonoBehaviour<UIManager>.Instance.pageChanged += OnPageChanged;
    }

    private void OnPageChanged(PagePresenter page)
    {
        if (page is IBgEffect)
        {
            // The page picks a ColorCategory and GetBgColor turns it into top and bottom colors.
            // The tone row is the partner ID plus 7, e.g. partner 2 gives row 9, unless an event
            // page type overrides it in BGToneSet.
            var ef = (page as IBgEffect).GetBgColor();
            var effectColor = this.GetBgColor(ef);
            Show(effectColor.Item1, effectColor.Item2, SingletonMonoBehaviour<UserDataRepository>.Instance.common.PartnerId + 7);
        }
        else
        {
            Hide();
        }

        // Runs for every page, effect or not, so the shop object shows only on CardTradePage and
        // the normal one everywhere else.
        bool isShop = page is CardTradePage;
        _normal.SetActive(!isShop);
        _shop.SetActive(isShop);
    }

    private void Show(Color color1, Color color2, int color3)
    {
        // Only a sequence still playing is killed. Stopping it midway lets the new tweens start
        // from whatever values it reached, since the DOTween getters read the current color and
        // position.
        if (_seqCache != null && _seqCache.IsPlaying())
        {
            _seqCache.Kill();
        }
        if (Debug.isDebugBuild)
        {
            // Reads the same row as BGToneSet's default branch, so in debug builds color3 must
            // already be a valid row here.
            Debug.Log("BG color3=" + color3 + "  RGB=" + _mulColorSet[color3, 0] + " " + _mulColorSet[color3, 1] + " " + _mulColorSet[color3, 2]);
        }
        // Append starts the background tween and each Join runs alongside it, so color, overlay,
        // camera offset and tone all move over the same 0.5 seconds. The camera's local position
        // goes to (-0.4, 0.2, 0), which Hide undoes by returning it to zero.
        _seqCache = DOTween.Sequence()
            .Append(DOTween.To(() => _bg.color, x => _bg.color = x, color1, TWEEN_DURATION))
            .Join(_bgEffectMaterial.DOColor(color2, TWEEN_DURATION))
            .Join(SingletonMonoBehaviour<L2DCameraCtrl>.Instance.transform.DOLocalMove(new Vector3(-0.4f, 0.2f, 0f), TWEEN_DURATION))
            .Join(BGToneSet(color3))
        ;
        // Emission starts here and runs until Hide stops it.
        _digitalParticle.Play();
    }

    private void Hide()
    {
        if (_seqCache != null && _seqCache.IsPlaying())
        {
            _seqCache.Kill();
        }
        // Mirrors Show: the background goes back to white, the overlay to transparent, the camera
        // to its origin and the tone to row 0.
        _seqCache = DOTween.Sequence()
            .Append(DOTween.To(() => _bg.color, x => _bg.color = x, Color.white, TWEEN_DURATION))
            .Join(_bgEffectMaterial.DOColor(new Color(0, 0, 0, 0), TWEEN_DURATION))
            .Join(SingletonMonoBehaviour<L2DCameraCtrl>.Instance.transform.DOLocalMove(Vector3.zero, TWEEN_DURATION))
            .Join(BGToneSet(0))
        ;
        _digitalParticle.Stop();
    }

    /// <summary>
    /// MultyCulure で地形をトーンセット
    /// </summary>
    public Sequence BGToneSet(int color3)
    {
        // Event page types take priority over color3. Each of the four event towns uses its own
        // fixed row (4 to 7), so during an event even Hide's row 0 is replaced by the event row.
        // Only the default branch reads color3.
        switch (SingletonMonoBehaviour<UserDataRepository>.Instance.isEventPageType)
        {
        case ConstValue.Event_Town_Jun:
            // Each branch tweens the three properties in parallel through the accessors below,
            // which read and write _bg.material.
            return DOTween.Sequence().Append(
                DOTween.To(() => SetMulRed, r => SetMulRed = r
                , _mulColorSet[4, 0], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulGreen, g => SetMulGreen = g,
                _mulColorSet[4, 1], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulBlue, b => SetMulBlue = b,
                _mulColorSet[4, 2], TWEEN_DURATION));

        case ConstValue.Event_Town_Sally:
            return DOTween.Sequence().Append(
                DOTween.To(() => SetMulRed, r => SetMulRed = r
                , _mulColorSet[5, 0], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulGreen, g => SetMulGreen = g,
                _mulColorSet[5, 1], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulBlue, b => SetMulBlue = b,
                _mulColorSet[5, 2], TWEEN_DURATION));

        case ConstValue.Event_Town_Dr:
            return DOTween.Sequence().Append(
                DOTween.To(() => SetMulRed, r => SetMulRed = r
                , _mulColorSet[6, 0], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulGreen, g => SetMulGreen = g,
                _mulColorSet[6, 1], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulBlue, b => SetMulBlue = b,
                _mulColorSet[6, 2], TWEEN_DURATION));

        case ConstValue.Event_Town_Boss:
            return DOTween.Sequence().Append(
                DOTween.To(() => SetMulRed, r => SetMulRed = r
                , _mulColorSet[7, 0], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulGreen, g => SetMulGreen = g,
                _mulColorSet[7, 1], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulBlue, b => SetMulBlue = b,
                _mulColorSet[7, 2], TWEEN_DURATION));

        default:
            return DOTween.Sequence().Append(
                DOTween.To(() => SetMulRed, r => SetMulRed = r
                , _mulColorSet[color3, 0], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulGreen, g => SetMulGreen = g,
                _mulColorSet[color3, 1], TWEEN_DURATION))
                .Join(DOTween.To(() => SetMulBlue, b => SetMulBlue = b,
                _mulColorSet[color3, 2], TWEEN_DURATION));
        }
    }

    /// <summary>
    /// Returns the top color in Item1 and the bottom color in Item2; Show tweens _bg to Item1 and
    /// the overlay material to Item2.
    /// </summary>
    private UniRx.Tuple<Color, Color> GetBgColor(ColorCategory color)
    {
        Color topColor, bottomColor;
        switch (color)
        {
            case ColorCategory.Pink:
                topColor = new Color(1f, 0.25f, 1f, 1f);
                // The bottom color is the top darkened by 0.1 per channel with alpha 0.05, e.g.
                // Pink (1, 0.25, 1, 1) gives (0.9, 0.15, 0.9, 0.05).
                bottomColor = new Color(topColor.r - 0.1f, topColor.g - 0.1f, topColor.b - 0.1f, 0.05f);
                break;
            case ColorCategory.Red:
                topColor = new Color(1f, 0.75f, 0.75f, 1f);
                bottomColor = new Color(topColor.r - 0.1f, topColor.g - 0.1f, topColor.b - 0.1f, 0.05f);
                break;
            case ColorCategory.Green:
                topColor = new Color(0.5f, 1f, 0.5f, 1f);
                bottomColor = new Color(topColor.r - 0.1f, topColor.g - 0.1f, topColor.b - 0.1f, 0.05f);
                break;
            case ColorCategory.LightGreen:
                topColor = new Color(0.5f, 1f, 0.75f, 1f);
                bottomColor = new Color(topColor.r - 0.1f, topColor.g - 0.1f, topColor.b - 0.1f, 0.05f);
                break;
            case ColorCategory.Blue:
                topColor = new Color(0.25f, 0.75f, 1f, 1f);
                bottomColor = new Color(topColor.r - 0.1f, topColor.g - 0.1f, topColor.b - 0.1f, 0.05f);
                break;
            case ColorCategory.Yellow:
                topColor = new Color(1f, 1f, 0.5f, 1f);
                bottomColor = new Color(topColor.r - 0.1f, topColor.g - 0.1f, topColor.b - 0.1f, 0.05f);
                break;
            default:
                // A value outside the named categories leaves both colors opaque white.
                bottomColor = topColor = Color.white;
                break;
        }
        return new UniRx.Tuple<Color, Color>(topColor, bottomColor);
    }
    
    /// <summary>
    /// Gets or sets the mulRed color on _bg.material, Unity's per-renderer material instance, so
    /// the shared asset is not changed. Both accessors fill the cached ID on first use, since
    /// either may run first.
    /// </summary>
    private Color SetMulRed
    {
        get
        {
            if (_mulredid == -1)
            {
                _mulredid = Shader.PropertyToID(MUL_RED);
            }
            return _bg.material.GetColor(_mulredid);
        }
        set
        {
            if (_mulredid == -1)
            {
                _mulredid = Shader.PropertyToID(MUL_RED);
            }
            _bg.material.SetColor(_mulredid, value);
        }
    }
    /// <summary>
    /// Same pattern as SetMulRed, for mulGreen.
    /// </summary>
    private Color SetMulGreen
    {
        get
        {
            if (_mulgreenid == -1)
            {
                _mulgreenid = Shader.PropertyToID(MUL_GREEN);
            }
            return _bg.material.GetColor(_mulgreenid);
        }
        set
        {
            if (_mulgreenid == -1)
            {
                _mulgreenid = Shader.PropertyToID(MUL_GREEN);
            }
            _bg.material.SetColor(_mulgreenid, value);
        }

    }

    /// <summary>
    /// Same pattern as SetMulRed, for mulBlue.
    /// </summary>
    private Color SetMulBlue
    {
        get
        {
            if (_mulblueid == -1)
            {
                _mulblueid = Shader.PropertyToID(MUL_BLUE);
            }
            return _bg.material.GetColor(_mulblueid);
        }
        set
        {
            if (_mulblueid == -1)
            {
                _mulblueid = Shader.PropertyToID(MUL_BLUE);
            }
            _bg.material.SetColor(_mulblueid, value);
        }
    }
}
