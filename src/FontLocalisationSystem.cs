/*
 * Resolves, loads and reference-counts the font resources used for text, choosing them by the
 * current system language and a style key. Each public getter maps a FontType to a FontDescriptor
 * through GetFontDescriptor. It loads the named TextMeshPro font asset, material or TTF font from
 * the Fonts folder on the first request, caches it by name and counts outstanding requests. The
 * matching return methods lower those counts and unload a resource once its count reaches zero, so
 * every getter call needs one later return. Counts and caches are keyed by resource name, so style
 * keys that name the same resource share one entry.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared state is six instance dictionaries: for each resource kind, one cache of loaded objects
/// and one count of outstanding requests. The language tables are static. The counts live on the
/// instance and are not cleared when the language changes. The descriptor is recomputed from the
/// current language on every call, so a getter and its matching return resolve to the same names
/// only if the language is unchanged between them. Otherwise the return lowers the count of a
/// different name, and the first name keeps its count and stays loaded.
/// </summary>
public class FontLocalisationSystem : AppSingleton<FontLocalisationSystem>
{

    // adding a new font is a 3 step process
    // 1) add your font asset to the relevant folders and commit to the version control
    // 2) reference the font within the relevant FontType enums
    // 3) add your font assets to the relevant FontDescriptor in the k_languageToFontTypeToFontName dictionary with the FontType enum as the key
	
    public enum FontType
    {
        /// <summary>
        /// Members take implicit values starting at zero, so REGULAR is 0 and each later member is
        /// one higher. In the eight tables from English to Turkish, REGULAR names exactly the three
        /// resources of k_fallbackFontDescriptor. An unsupported language therefore renders every
        /// style with these same resources.
        /// </summary>
        REGULAR,
        /// <summary>
        /// In every table this shares the font asset and TTF of REGULAR and differs only by
        /// material. In English, fetching the asset for both REGULAR and SINGLE_SHADOW loads
        /// ABFlockText-Regular SDF once and leaves its asset count at 2. The two materials,
        /// ABFlockText-Regular SDF and ABFlockText-Regular SDF Singleshadow, are loaded and counted
        /// separately.
        /// </summary>
        SINGLE_SHADOW,
        /// <summary>
        /// In the Chinese, Japanese and Korean tables, this and HEADLINE_BOLD, HEADLINE_BOLD_ITALIC
        /// and HEADLINE_ITALIC name the same asset, plain material and TTF as REGULAR. Fetching any
        /// mix of them in those languages raises one shared count per resource instead of loading
        /// separate faces.
        /// </summary>
        HEADLINE,
        /// <summary>
        /// The eight tables from English to Turkish give this style its own Bold asset, material
        /// and TTF, all three distinct from HEADLINE. Returning it never lowers the counts held by
        /// HEADLINE in those languages.
        /// </summary>
        HEADLINE_BOLD,
        /// <summary>
        /// Heads the five BOLD_ITALIC members. In the English-to-Turkish tables all five share the
        /// ABFlockHeadline-BoldItalic SDF asset and the ABFlockHeadline-BoldItalic TTF. Fetching
        /// several of them raises one shared asset count, while each member gets its own material
        /// with its own count.
        /// </summary>
        HEADLINE_BOLD_ITALIC,
        /// <summary>
        /// In the Chinese, Japanese and Korean tables, this and HEADLINE_ITALIC_BUTTON_BEIGE name
        /// the same SDF Button Beige material, so the two share one material count there. In the
        /// other tables the two names differ: BoldItalic SDF Button Beige versus Italic SDF Beige
        /// Button Font.
        /// </summary>
        HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,
        /// <summary>
        /// Bold-italic button materials in the English-to-Turkish tables follow the pattern face
        /// SDF Button Blue, while the italic buttons use face SDF Blue Button Font. Each string is
        /// appended verbatim to Fonts/ as a load path, so a renamed resource has to be renamed in
        /// every table row that names it.
        /// </summary>
        HEADLINE_BOLD_ITALIC_BUTTON_BLUE,
        /// <summary>
        /// As with beige and blue, the Chinese, Japanese and Korean tables map this and
        /// HEADLINE_ITALIC_BUTTON_GREEN to one material. Fetching both in Korean loads
        /// DroidSansFallback_Korean SDF Button Green once and sets its count to 2.
        /// </summary>
        HEADLINE_BOLD_ITALIC_BUTTON_GREEN,
        /// <summary>
        /// In the Chinese, Japanese and Korean tables, this shares the language's SingleShadow
        /// material with SINGLE_SHADOW and HEADLINE_ITALIC_SINGLE_SHADOW, so those three styles
        /// draw on one material count per language. The English-to-Turkish tables give each of the
        /// three a distinct material.
        /// </summary>
        HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,
        /// <summary>
        /// Heads the ten HEADLINE_ITALIC members. In the English-to-Turkish tables all ten share
        /// the ABFlockHeadline-Italic SDF asset and the ABFlockHeadline-Italic TTF and differ only
        /// by material. The asset count for that name can therefore be raised by any of the ten
        /// styles.
        /// </summary>
        HEADLINE_ITALIC,
        HEADLINE_ITALIC_BUTTON_BEIGE,
        HEADLINE_ITALIC_BUTTON_BLUE,
        HEADLINE_ITALIC_BUTTON_GREEN,
        /// <summary>
        /// The Chinese, Japanese and Korean tables put Green Button Font-Overlay before the
        /// trailing SDF in the material name. The other tables append -Overlay after Green Button
        /// Font. Each string is a literal resource name, so neither form can be built from the
        /// other.
        /// </summary>
        HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,
        /// <summary>
        /// The English-to-Turkish tables insert -Pink into the italic face name, giving
        /// ABFlockHeadline-Italic-Pink SDF. The Chinese, Japanese and Korean tables attach it to
        /// the language face instead, for example DroidSansFallback_Korean-Pink SDF.
        /// </summary>
        HEADLINE_ITALIC_PINK,
        HEADLINE_ITALIC_SINGLE_SHADOW,
        /// <summary>
        /// Every table, including the Chinese, Japanese and Korean ones, gives this its own
        /// AlwaysOnTop-WorldSpace material. That material is distinct from both the plain
        /// SingleShadow material and the WorldSpace material.
        /// </summary>
        HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,
        /// <summary>
        /// Unlike the other single-shadow members, the Chinese, Japanese and Korean tables map this
        /// to the language's plain material. There it shares the material count of REGULAR, so
        /// returning it lowers that same count and can unload the material REGULAR text is using.
        /// </summary>
        HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,
        /// <summary>
        /// The Chinese, Japanese and Korean tables keep a dedicated SingleShadow-WorldSpace
        /// material for this member, unlike the overlay member just above.
        /// </summary>
        HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,
        /// <summary>
        /// In the English-to-Turkish tables this shares the asset and material of REGULAR but names
        /// the AngryBirdsText-Regular TTF. Only GetTTF and ReturnTTFFontReference resolve it
        /// differently from REGULAR. In the Chinese, Japanese and Korean tables it matches REGULAR
        /// in all three names.
        /// </summary>
        ANGRYBIRDSTEXT_REGULAR,
        /// <summary>
        /// Like the member above, this differs from REGULAR only in its TTF name,
        /// AngrybirdsText_AllCaps_Regular, which uses underscores and its own capitalisation. The
        /// name is passed unchanged into the Fonts/ path.
        /// </summary>
        ANGRYBIRDSTEXT_ALLCAPS_REGULAR,
        /// <summary>
        /// In the English-to-Turkish tables this pairs the ABFlockHeadline-Regular SDF asset and
        /// material with the ABFlockHeadline-Bold-Score TTF. The TextMeshPro path and the TTF path
        /// of this one style therefore resolve to different faces.
        /// </summary>
        HEADLINE_BOLD_SCORE,
        /// <summary>
        /// No table has a TOTAL row, so GetFontDescriptor always returns k_fallbackFontDescriptor
        /// for it, whatever the language. Its value, 22, equals the number of members before it and
        /// grows by one for each member inserted ahead of it.
        /// </summary>
        TOTAL
    }
    
    /// <summary>
    /// Names the three resources that make up one style in one language. Each string is used both
    /// as a cache and count key and, after the Fonts/ prefix, as the load path. As a struct it is
    /// returned by value, so GetFontDescriptor hands callers a copy and changing that copy leaves
    /// the table unchanged.
    /// </summary>
    public struct FontDescriptor
    {
        /// <summary>
        /// Name of the TextMeshPro font asset. GetFontAsset loads it with the .asset extension and
        /// uses it as the key of m_fontAssets and m_fontAssetCounts. ReturnTMProFontReferences
        /// decrements the same key.
        /// </summary>
        public string m_TMP_FontAssetName;
        /// <summary>
        /// Material name. GetMaterial loads it with the .mat extension and uses it as the key of
        /// m_fontMaterials and m_fontMaterialCounts. Within one face this is usually the only field
        /// that differs between styles.
        /// </summary>
        public string m_material;
        /// <summary>
        /// TTF font name. GetTTF loads it with the .ttf extension and uses it as the key of
        /// m_ttfFonts and m_ttfFontCounts. Only ReturnTTFFontReference releases it, never
        /// ReturnTMProFontReferences.
        /// </summary>
        public string m_ttf;

        /// <summary>
        /// Argument order is asset, material, TTF, and every table row relies on it. Swapping two
        /// arguments would send one kind's name to another kind's getter, which would then look for
        /// it with the wrong extension.
        /// </summary>
        public FontDescriptor(string in_TMP_FontAssetName, string in_material, string in_ttf)
        {
            m_TMP_FontAssetName = in_TMP_FontAssetName;
            m_material = in_material;
            m_ttf = in_ttf;
        }
    }

    /// <summary>
    /// A path in the same Fonts folder the getters load from, written with the prefix already
    /// included. The getters build their own paths from descriptor names and do not read this
    /// constant.
    /// </summary>
    public const string k_emptyFontPath = "Fonts/Empty SDF";
	
    /// <summary>
    /// Loaded TextMeshPro font assets keyed by asset name. Entries are added or overwritten on load
    /// and are not removed on unload. Whether an entry is usable is decided by its count in
    /// m_fontAssetCounts, not by whether the entry exists.
    /// </summary>
    private Dictionary<string, TMP_FontAsset> m_fontAssets = new Dictionary<string, TMP_FontAsset>();
    /// <summary>
    /// Outstanding GetFontAsset requests per asset name. Zero or below means not loaded, so the
    /// next GetFontAsset for that name loads it again. Example: two English REGULAR requests give
    /// 2; one return gives 1; a second return gives 0 and unloads the asset.
    /// </summary>
    private Dictionary<string, int> m_fontAssetCounts = new Dictionary<string, int>();
    
    /// <summary>
    /// Loaded materials keyed by material name. As with the asset cache, an entry outlives its
    /// unload and is overwritten by the next load of the same name.
    /// </summary>
    private Dictionary<string, Material> m_fontMaterials = new Dictionary<string, Material>();
    /// <summary>
    /// Outstanding GetMaterial requests per material name. Zero or below triggers a reload on the
    /// next request. In Japanese, REGULAR and HEADLINE share DroidSansFallback_Japanese SDF, so one
    /// request for each gives a count of 2.
    /// </summary>
    private Dictionary<string, int> m_fontMaterialCounts = new Dictionary<string, int>();

    /// <summary>
    /// Loaded TTF fonts keyed by TTF name. Its lifetime is managed only by GetTTF and
    /// ReturnTTFFontReference, separately from the TextMeshPro caches.
    /// </summary>
    private Dictionary<string, Font> m_ttfFonts = new Dictionary<string, Font>();
    /// <summary>
    /// Outstanding GetTTF requests per TTF name. In the Chinese, Japanese and Korean tables every
    /// style names DroidSansFallback, so all TTF requests in those languages add to this single
    /// key.
    /// </summary>
    private Dictionary<string, int> m_ttfFontCounts = new Dictionary<string, int>();

    /// <summary>
    /// Used when the current language has no table or its table lacks the requested style. Its
    /// three names equal the English REGULAR row, so an unsupported language shows every style with
    /// the regular text asset, material and TTF.
    /// </summary>
    private static readonly FontDescriptor k_fallbackFontDescriptor = new FontDescriptor("ABFlockText-Regular SDF", "ABFlockText-Regular SDF", "ABFlockText-Regular");

	/// <summary>
	/// A two-level lookup from the current SystemLanguage, then the FontType, to a descriptor.
	/// Twelve languages are listed, and any other language falls back for every style. The eight
	/// tables from English to Turkish hold the same rows. The Chinese, Japanese and Korean tables
	/// use one asset per language and the DroidSansFallback TTF, varying only the material. Rows
	/// that repeat a name share one loaded object and one count. Being static readonly fixes the
	/// field's reference but not the dictionaries' contents.
	/// </summary>
	public static readonly Dictionary<SystemLanguage, Dictionary<FontType, FontDescriptor>> k_languageToFontTypeToFontName = new Dictionary<SystemLanguage, Dictionary<FontType, FontDescriptor>>()
	{
		{
			SystemLanguage.English,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",               "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",       "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") }, 
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
			}
		},
		{
			SystemLanguage.French,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",       "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") }, 
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
			}
		},
		{
			SystemLanguage.Italian,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",       "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
            }
		},
		{
			SystemLanguage.Spanish,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",       "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
			}
		},
		{
			SystemLanguage.German,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",       "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
			}
		},
		{
			SystemLanguage.Portuguese,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",       "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
			}
		},
		{
			SystemLanguage.Russian,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",      "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
			}
		},
		{
			SystemLanguage.Turkish,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                   "ABFlockText-Regular") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF Singleshadow",     "ABFlockText-Regular") },
                { FontType.HEADLINE,                                                    new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("ABFlockHeadline-Bold SDF",                  "ABFlockHeadline-Bold SDF",                 "ABFlockHeadline-Bold") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF",           "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Beige",              "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Blue",               "ABFlockHeadline-BoldItalic") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic SDF Button Green",              "ABFlockHeadline-BoldItalic") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("ABFlockHeadline-BoldItalic SDF",            "ABFlockHeadline-BoldItalic-SingleShadow SDF",              "ABFlockHeadline-BoldItalic") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF",                               "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Beige Button Font",             "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Blue Button Font",              "ABFlockHeadline-Italic") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font",             "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic SDF Green Button Font-Overlay",     "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-Pink SDF",                          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow SDF",                  "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-Overlay SDF",          "ABFlockHeadline-Italic") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("ABFlockHeadline-Italic SDF",                "ABFlockHeadline-Italic-SingleShadow-WorldSpace SDF",       "ABFlockHeadline-Italic") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngryBirdsText-Regular") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("ABFlockText-Regular SDF",                   "ABFlockText-Regular SDF",                  "AngrybirdsText_AllCaps_Regular") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Regular SDF",              "ABFlockHeadline-Bold-Score") }, 
			}
		},
		{
			SystemLanguage.ChineseSimplified,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified-SingleShadow SDF",     "DroidSansFallback") },
                { FontType.HEADLINE,                                                    new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF Button Beige",     "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF Button Blue",      "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF Button Green",     "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified-SingleShadow SDF",     "DroidSansFallback") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF Button Beige",     "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF Button Blue",      "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF Button Green",     "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified Green Button Font-Overlay SDF",    "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified-Pink SDF",             "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified-SingleShadow SDF",     "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",           "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified-SingleShadow-WorldSpace SDF",   "DroidSansFallback") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("DroidSansFallback_ChineseSimplified SDF",   "DroidSansFallback_ChineseSimplified SDF",                  "DroidSansFallback") }, 
			}
		},
		{
			SystemLanguage.ChineseTraditional,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional-SingleShadow SDF",     "DroidSansFallback") },
                { FontType.HEADLINE,                                                    new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF Button Beige",     "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF Button Blue",      "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF Button Green",     "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional-SingleShadow SDF",     "DroidSansFallback") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF Button Beige",     "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF Button Blue",      "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF Button Green",     "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional Green Button Font-Overlay SDF",    "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional-Pink SDF",             "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional-SingleShadow SDF",     "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",           "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional-SingleShadow-WorldSpace SDF",   "DroidSansFallback") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("DroidSansFallback_ChineseTraditional SDF",   "DroidSansFallback_ChineseTraditional SDF",                  "DroidSansFallback") }, 
			}
		},
		{
			SystemLanguage.Japanese,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese-SingleShadow SDF",              "DroidSansFallback") },
                { FontType.HEADLINE,                                                    new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF Button Beige",              "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF Button Blue",               "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF Button Green",              "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese-SingleShadow SDF",              "DroidSansFallback") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF Button Beige",              "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF Button Blue",               "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF Button Green",              "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese Green Button Font-Overlay SDF",              "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese-Pink SDF",                      "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese-SingleShadow SDF",              "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("DroidSansFallback_Japanese SDF",           "DroidSansFallback_Japanese-SingleShadow-AlwaysOnTop-WorldSpace SDF",   "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese-SingleShadow-WorldSpace SDF",   "DroidSansFallback") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("DroidSansFallback_Japanese SDF",            "DroidSansFallback_Japanese SDF",                           "DroidSansFallback") }, 
			}
		},
		{
			SystemLanguage.Korean,
			new Dictionary<FontType, FontDescriptor>()
			{
		        { FontType.REGULAR,                                                     new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") },
                { FontType.SINGLE_SHADOW,                                               new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean-SingleShadow SDF",                "DroidSansFallback") },
                { FontType.HEADLINE,                                                    new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD,                                               new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC,                                        new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BEIGE,                           new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF Button Beige",                "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_BLUE,                            new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF Button Blue",                 "DroidSansFallback") }, 
		        { FontType.HEADLINE_BOLD_ITALIC_BUTTON_GREEN,                           new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF Button Green",                "DroidSansFallback") },
		        { FontType.HEADLINE_BOLD_ITALIC_SINGLE_SHADOW,                          new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean-SingleShadow SDF",                "DroidSansFallback") },
                { FontType.HEADLINE_ITALIC,                                             new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BEIGE,                                new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF Button Beige",                "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_BLUE,                                 new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF Button Blue",                 "DroidSansFallback") }, 
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN,                                new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF Button Green",                "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_BUTTON_GREEN_OVERLAY,                        new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean Green Button Font-Overlay SDF",   "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_PINK,                                        new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean-Pink SDF",                        "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW,                               new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean-SingleShadow SDF",                "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE_ALWAYS_ON_TOP,     new FontDescriptor("DroidSansFallback_Korean SDF",             "DroidSansFallback_Korean-SingleShadow-AlwaysOnTop-WorldSpace SDF",     "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_OVERLAY,                       new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") },
		        { FontType.HEADLINE_ITALIC_SINGLE_SHADOW_WORLD_SPACE,                   new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean-SingleShadow-WorldSpace SDF",     "DroidSansFallback") },
		        { FontType.ANGRYBIRDSTEXT_REGULAR,                                      new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") },
                { FontType.ANGRYBIRDSTEXT_ALLCAPS_REGULAR,                              new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") },
                { FontType.HEADLINE_BOLD_SCORE,                                         new FontDescriptor("DroidSansFallback_Korean SDF",              "DroidSansFallback_Korean SDF",                             "DroidSansFallback") }, 
			}
		}
	};

    /// <summary>
    /// Returns the TextMeshPro font asset for the style in the current language. It loads the asset
    /// only when its count is zero or below and counts this request either way. Each call needs one
    /// later ReturnTMProFontReferences for the same style under the same language. That return also
    /// lowers the material count, so it expects a GetMaterial for the style as well. Example in
    /// English: HEADLINE_ITALIC loads ABFlockHeadline-Italic SDF with count 1, then
    /// HEADLINE_ITALIC_PINK reuses it with count 2.
    /// </summary>
    public TMP_FontAsset GetFontAsset(FontType in_fontType)
    {
        // Resolved fresh from the current language on each call, so the same style can give a
        // different name after a language change.
        string fontName = GetFontDescriptor(in_fontType).m_TMP_FontAssetName;
        // The default of 0 covers a name never requested, which sends the first request into the
        // load branch.
        int assetCount = DictionaryUtils.GetValueOrDefault(m_fontAssetCounts, fontName, 0);
        // Zero or below also covers a name whose asset was unloaded by a return. The entry left in
        // the cache is then replaced before anything is returned, so an unloaded object is not
        // handed out.
        if (assetCount <= 0)
        {
            // The path is Fonts/ plus the descriptor name, with the .asset extension passed
            // separately. Whatever the loader returns is stored under the name and replaces any
            // entry left by an earlier unload.
            DictionaryUtils.AddOrUpdate(m_fontAssets, fontName, AssetBundleLoaderSystem.LoadResource<TMP_FontAsset>("Fonts/" + fontName, ".asset"));
        }
        // The count rises on every call, including the one that loads, so after a first request
        // the name's count is 1.
        assetCount++;
        // Stored before returning, so a later return sees this request even if the caller drops
        // the result.
        DictionaryUtils.AddOrUpdate(m_fontAssetCounts, fontName, assetCount);

        // Reading back from the cache serves both branches: it returns the object just stored on a
        // load, or the one stored by an earlier request. The null default applies only if the name
        // has no entry at all.
        return DictionaryUtils.GetValueOrDefault(m_fontAssets, fontName, null);
    }

    /// <summary>
    /// Material counterpart of GetFontAsset, counted per material name and released by
    /// ReturnTMProFontReferences. Example in Japanese: GetMaterial(REGULAR) loads
    /// DroidSansFallback_Japanese SDF with count 1. GetMaterial(HEADLINE) then finds the same name
    /// with count 2 and loads nothing.
    /// </summary>
    public Material GetMaterial(FontType in_fontType)
    {
        // Distinct styles of one face usually differ here, so this count tends to track a single
        // style more closely than the shared asset count.
        string materialName = GetFontDescriptor(in_fontType).m_material;
        int assetCount = DictionaryUtils.GetValueOrDefault(m_fontMaterialCounts, materialName, 0);
        // Same rule as the asset getter: zero or below means the material must be loaded, whether
        // it was never requested or was unloaded.
        if (assetCount <= 0)
        {
            // Loads Fonts/ plus the material name with the .mat extension, replacing any entry
            // left after an earlier unload.
            DictionaryUtils.AddOrUpdate(m_fontMaterials, materialName, AssetBundleLoaderSystem.LoadResource<Material>("Fonts/" + materialName, ".mat"));
        }
        // Incremented on both branches, so the count equals the number of GetMaterial calls not
        // yet balanced by a return.
        assetCount++;
        DictionaryUtils.AddOrUpdate(m_fontMaterialCounts, materialName, assetCount);

        // Returns the cached material, which is the one just loaded or the one already held for
        // this name.
        return DictionaryUtils.GetValueOrDefault(m_fontMaterials, materialName, null);
    }

    /// <summary>
    /// TTF counterpart of GetFontAsset, counted per TTF name and released only by
    /// ReturnTTFFontReference. Example in English: REGULAR and SINGLE_SHADOW both name
    /// ABFlockText-Regular, giving one load and count 2. ANGRYBIRDSTEXT_REGULAR names
    /// AngryBirdsText-Regular, which gets its own load and count 1.
    /// </summary>
    public Font GetTTF(FontType in_fontType)
    {
        // In the Chinese, Japanese and Korean tables this is DroidSansFallback for every style, so
        // all TTF requests there share one key.
        string ttf = GetFontDescriptor(in_fontType).m_ttf;
        int assetCount = DictionaryUtils.GetValueOrDefault(m_ttfFontCounts, ttf, 0);
        // A count at or below zero means no live TTF for this name, so the loader is called again.
        if (assetCount <= 0)
        {
            // Loads Fonts/ plus the TTF name with the .ttf extension and stores the result under
            // that name.
            DictionaryUtils.AddOrUpdate(m_ttfFonts, ttf, AssetBundleLoaderSystem.LoadResource<Font>("Fonts/" + ttf, ".ttf"));
        }
        // Every call adds one, so balanced use needs exactly one ReturnTTFFontReference per
        // GetTTF.
        assetCount++;
        DictionaryUtils.AddOrUpdate(m_ttfFontCounts, ttf, assetCount);

        // Returns the cached font for the name, loaded on this call or an earlier one.
        return DictionaryUtils.GetValueOrDefault(m_ttfFonts, ttf, null);
    }

    /// <summary>
    /// Releases one request for both the material and the TextMeshPro asset of the style, the pair
    /// handed out by GetMaterial and GetFontAsset. Each count is handled on its own, so a shared
    /// asset survives while other styles still hold it. Example in English after fetching
    /// HEADLINE_ITALIC and HEADLINE_ITALIC_PINK: returning PINK takes the Pink material from 1 to 0
    /// and unloads it, while the Italic asset goes from 2 to 1 and stays loaded.
    /// </summary>
    public void ReturnTMProFontReferences(FontType in_fontType)
    {
        // Looked up once and used for both names, so both decrements follow the same language. A
        // language change since the getters ran would point this lookup at different names.
        FontDescriptor descriptor = GetFontDescriptor(in_fontType);

        string materialName = descriptor.m_material;
        // Reads 0 for a name never fetched, in which case the store below leaves it at -1. Returns
        // must therefore not outnumber GetMaterial calls for a name.
        int materialAssetCount = DictionaryUtils.GetValueOrDefault(m_fontMaterialCounts, materialName, 0);
        materialAssetCount--;
        // Stored before the unload check, so the count is already at zero when the material is
        // unloaded and the next GetMaterial reloads it.
        DictionaryUtils.AddOrUpdate(m_fontMaterialCounts, materialName, materialAssetCount);
        // Zero or below triggers the unload. The cache entry is not removed, but GetMaterial's own
        // check reloads the name before returning anything for it.
        if (materialAssetCount <= 0)
        {
            // Hands the cached material to Unity's Resources.UnloadAsset. The dictionary keeps the
            // reference, so the count, not the entry, shows whether the material is live.
            Resources.UnloadAsset(DictionaryUtils.GetValueOrDefault(m_fontMaterials, materialName, null));
        }

        // Same decrement, store and check sequence for the TextMeshPro asset. It runs whatever the
        // material step did, so both resources are always released together.
        string TMP_FontAsset = descriptor.m_TMP_FontAssetName;
        int fontAssetCount = DictionaryUtils.GetValueOrDefault(m_fontAssetCounts, TMP_FontAsset, 0);
        // If several styles share this asset, the count only falls by one here. In English, two
        // italic styles give 2, and one return leaves 1.
        fontAssetCount--;
        DictionaryUtils.AddOrUpdate(m_fontAssetCounts, TMP_FontAsset, fontAssetCount);
        // Unloads only when the last outstanding request for this asset name is released.
        if (fontAssetCount <= 0)
        {
            // The entry stays in m_fontAssets after the unload and is overwritten when
            // GetFontAsset next loads the name.
            Resources.UnloadAsset(DictionaryUtils.GetValueOrDefault(m_fontAssets, TMP_FontAsset, null));
        }
    }

    /// <summary>
    /// TTF counterpart of ReturnTMProFontReferences, balancing one GetTTF call. It touches only the
    /// TTF count, so TextMeshPro and TTF references are released independently. Example in English
    /// after GetTTF(REGULAR) and GetTTF(SINGLE_SHADOW): the first return leaves ABFlockText-Regular
    /// at 1, and the second brings it to 0 and unloads it.
    /// </summary>
    public void ReturnTTFFontReference(FontType in_fontType)
    {
        // Resolved from the current language, which must be the one in effect at the matching
        // GetTTF.
        FontDescriptor descriptor = GetFontDescriptor(in_fontType);

        string ttf = descriptor.m_ttf;
        // A name never fetched reads as 0 and becomes -1 after the decrement below.
        int ttfAssetCount = DictionaryUtils.GetValueOrDefault(m_ttfFontCounts, ttf, 0);
        ttfAssetCount--;
        // Stored before the unload so that the next GetTTF sees zero or below and reloads.
        DictionaryUtils.AddOrUpdate(m_ttfFontCounts, ttf, ttfAssetCount);
        // Unloads on the last release. In the Chinese, Japanese and Korean tables that means the
        // last outstanding TTF request for any style in that language.
        if (ttfAssetCount <= 0)
        {
            // The unloaded font stays referenced in m_ttfFonts until a later GetTTF load
            // overwrites it.
            Resources.UnloadAsset(DictionaryUtils.GetValueOrDefault(m_ttfFonts, ttf, null));
        }
    }

    /// <summary>
    /// Picks the descriptor by the current language, then by the style, returning the fallback on a
    /// miss at either level. Dutch has no table, so every style gives the fallback. Japanese with
    /// TOTAL finds the table but not the key, so it also gives the fallback. Japanese with
    /// HEADLINE_ITALIC_PINK returns the row naming DroidSansFallback_Japanese-Pink SDF.
    /// </summary>
    private FontDescriptor GetFontDescriptor(FontType in_fontType)
    {
        // Read on every call and never cached here, so the language reported by LocalisationSystem
        // at call time decides which names are used.
        SystemLanguage currentLanguage = LocalisationSystem.GetInstance().GetLanguage();
        Dictionary<FontType, FontDescriptor> fontLanguageDictionary;
        // A language without a table skips straight to the fallback, without consulting any other
        // language's table.
        if (k_languageToFontTypeToFontName.TryGetValue(currentLanguage, out fontLanguageDictionary))
        {
            FontDescriptor fontDescriptor;
            // A language table missing the style, which is always the case for TOTAL, also ends at
            // the fallback.
            if (fontLanguageDictionary.TryGetValue(in_fontType, out fontDescriptor))
            {
                return fontDescriptor;
            }
        }
        // Both misses share this single return, so the fallback is also what gets counted and
        // unloaded for those lookups.
        return k_fallbackFontDescriptor;
    }
}
