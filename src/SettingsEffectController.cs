/*
 * Picks graphics settings at startup from the CPU core count and lets a settings message toggle
 * post-processing. Fewer cores turn off more. Under 8 cores disables lens dirt and RGB split,
 * under 4 all additional effects, and under 2 the directional light as well, with quality level 0.
 * It also raises enviromentDetail, which TerrainPrefabController takes as its skip chance, so
 * slower machines get less scenery.
 */
using UnityEngine;
using com.ootii.Messages;

public class SettingsEffectController : MonoBehaviour
{
    /// <summary>
    /// Static so TerrainPrefabController can read it in its Start, which runs after this Awake.
    /// </summary>
    public static float enviromentDetail = .75f;

    public LensDirtiness lensDirtnessEffect;
    public Light DirectionalLight;
    public CC_RGBSplit RGBSplitEffect;
    public CC_Base[] AdditionalEffects;

    float speed;
    public int TargetFrameRate = 30;    
    
    private void Awake()
    {
        Debug.Log("Processor Count:" + SystemInfo.processorCount);
        Debug.Log("Processor Count:" + SystemInfo.processorType);        
        Debug.Log(QualitySettings.GetQualityLevel());
        QualitySettings.IncreaseLevel();
        Debug.Log(QualitySettings.GetQualityLevel());

        MessageDispatcher.AddListener("OnEffectsUpdate", OnEffectsUpdate, true);
        Application.targetFrameRate = TargetFrameRate;
        enviromentDetail = .7f;
        // Whatever level IncreaseLevel reached, quality is then fixed at 1, or at 0 below 2 cores.
        QualitySettings.SetQualityLevel(1);

        if (SystemInfo.processorCount<8)
        {
            Debug.Log("Disable lensdirt");
            if (lensDirtnessEffect != null)
                lensDirtnessEffect.enabled = false;
            if (RGBSplitEffect != null)
                RGBSplitEffect.enabled = false;
            // Each lower tier raises the value further: 0.8, then 0.8765, then 0.98765.
            enviromentDetail = .8f;
            if (SystemInfo.processorCount<4)
            {
                Debug.Log("Disable effects!");
                enviromentDetail = .8765f;
                foreach (CC_Base item in AdditionalEffects)
                {
                    item.enabled = false;
                }
                if (SystemInfo.processorCount < 2)
                {
                    Debug.Log("Disable dir light");
                    DirectionalLight.enabled = false;
                    QualitySettings.SetQualityLevel(0);
                    enviromentDetail = .98765f;
                }
            }
        }
    }
    /// <summary>
    /// Null checks cover the two single effects; every AdditionalEffects entry is switched to the
    /// same state.
    /// </summary>
    void SetEffects(bool isTrue)
    {
        if (lensDirtnessEffect != null)
            lensDirtnessEffect.enabled = isTrue;
        if (RGBSplitEffect != null)
            RGBSplitEffect.enabled = isTrue;
        foreach (CC_Base item in AdditionalEffects)
        {
            item.enabled = isTrue;
        }
    }

    void OnEffectsUpdate(IMessage rMessage)
    {
        SetEffects((bool)rMessage.Data);
    }
}
