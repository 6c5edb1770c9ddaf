// Stand-in for the rest of the Unity API that the scripts use: UI, and attributes that only the editor reads.
namespace UnityEngine.Serialization { public class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string oldName) { } } }
namespace UnityEngine.UI { public class Slider : Component { public float value; } public class Image : Component { public Color color; } }
namespace Unity.Collections { public class ReadOnlyAttribute : System.Attribute { } }
namespace Unity.VisualScripting { public class SerializeAttribute : System.Attribute { } }
