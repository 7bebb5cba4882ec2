// Stand-in for the Post-processing Stack v1 (not its code): profile and effect models as plain data; nothing is rendered.
using System;

namespace UnityEngine.PostProcessing;

[Serializable]
public abstract class PostProcessingModel
{
    [SerializeField] bool m_Enabled;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
}

// Stand-in helper (v1 repeats this in every model): the model's settings struct.
[Serializable]
public abstract class PostProcessingModel<T> : PostProcessingModel where T : struct
{
    [SerializeField] T m_Settings;
    protected PostProcessingModel(T defaults) { m_Settings = defaults; }
    public T settings { get => m_Settings; set => m_Settings = value; }
}

[Serializable]
public class BloomModel : PostProcessingModel<BloomModel.Settings>
{
    [Serializable] public struct BloomSettings { public float intensity, threshold, softKnee, radius; public bool antiFlicker; }
    [Serializable] public struct LensDirtSettings { public Texture texture; public float intensity; }
    [Serializable] public struct Settings { public BloomSettings bloom; public LensDirtSettings lensDirt; }
    public BloomModel() : base(new Settings { bloom = new BloomSettings { intensity = 0.5f, threshold = 1.1f, softKnee = 0.5f, radius = 4f }, lensDirt = new LensDirtSettings { intensity = 3f } }) { }
}

[Serializable]
public class VignetteModel : PostProcessingModel<VignetteModel.Settings>
{
    public enum Mode { Classic, Masked }
    [Serializable] public struct Settings { public Mode mode; public Color color; public Vector2 center; public float intensity, smoothness, roundness; public Texture mask; public float opacity; public bool rounded; }
    public VignetteModel() : base(new Settings { color = Color.black, center = new Vector2(0.5f, 0.5f), intensity = 0.45f, smoothness = 0.2f, roundness = 1f, opacity = 1f }) { }
}

[Serializable]
public class ChromaticAberrationModel : PostProcessingModel<ChromaticAberrationModel.Settings>
{
    [Serializable] public struct Settings { public Texture2D spectralTexture; public float intensity; }
    public ChromaticAberrationModel() : base(new Settings { intensity = 0.1f }) { }
}

[Serializable]
public class ColorGradingModel : PostProcessingModel<ColorGradingModel.Settings>
{
    [Serializable] public struct BasicSettings { public float postExposure, temperature, tint, hueShift, saturation, contrast; }
    [Serializable] public struct Settings { public BasicSettings basic; }
    public ColorGradingModel() : base(new Settings { basic = new BasicSettings { saturation = 1f, contrast = 1f } }) { }
}

[Serializable]
public class DepthOfFieldModel : PostProcessingModel<DepthOfFieldModel.Settings>
{
    public enum KernelSize { Small, Medium, Large, VeryLarge }
    [Serializable] public struct Settings { public float focusDistance, aperture, focalLength; public bool useCameraFov; public KernelSize kernelSize; }
    public DepthOfFieldModel() : base(new Settings { focusDistance = 10f, aperture = 5.6f, focalLength = 50f, kernelSize = KernelSize.Medium }) { }
}

[Serializable]
public class MotionBlurModel : PostProcessingModel<MotionBlurModel.Settings>
{
    [Serializable] public struct Settings { public float shutterAngle; public int sampleCount; public float frameBlending; }
    public MotionBlurModel() : base(new Settings { shutterAngle = 270f, sampleCount = 10 }) { }
}

[Serializable]
public class GrainModel : PostProcessingModel<GrainModel.Settings>
{
    [Serializable] public struct Settings { public bool colored; public float intensity, size, luminanceContribution; }
    public GrainModel() : base(new Settings { colored = true, intensity = 0.5f, size = 1f, luminanceContribution = 0.8f }) { }
}

[Serializable]
public class AntialiasingModel : PostProcessingModel<AntialiasingModel.Settings>
{
    public enum Method { Fxaa, Taa }
    [Serializable] public struct Settings { public Method method; }
    public AntialiasingModel() : base(new Settings()) { }
}

public class PostProcessingProfile : ScriptableObject
{
    public AntialiasingModel antialiasing = new AntialiasingModel();
    public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
    public MotionBlurModel motionBlur = new MotionBlurModel();
    public BloomModel bloom = new BloomModel();
    public ColorGradingModel colorGrading = new ColorGradingModel();
    public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
    public GrainModel grain = new GrainModel();
    public VignetteModel vignette = new VignetteModel();
}

[RequireComponent(typeof(Camera))]
public class PostProcessingBehaviour : MonoBehaviour
{
    /// <summary>
    /// Holding a profile here changes nothing on screen, unlike the real PostProcessingBehaviour,
    /// which applies the profile's enabled effects to its camera's image.
    /// </summary>
    public PostProcessingProfile profile;
}
