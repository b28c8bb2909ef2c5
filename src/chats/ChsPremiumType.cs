/*
 * Declares the premium-type enum with an unknown zero value and two tiers, and registers it in a
 * file descriptor built from embedded bytes with no dependencies.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace chats {

  /// <summary>Holder for reflection information generated from ChsPremiumType.proto</summary>
  public static partial class ChsPremiumTypeReflection {
    #region Descriptor
    private static pbr::FileDescriptor descriptor;

    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static ChsPremiumTypeReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRDaHNQcmVtaXVtVHlwZS5wcm90bypACg5DaHNQcmVtaXVtVHlwZRIYChRV",
            "TktOT1dOX1BSRU1JVU1fVFlQRRAAEgoKBlNJTFZFUhABEggKBEdPTEQQAkI1",
            "CitjYXJ4LnJ0YS5jaGF0c2VydmVyLm1vZGVsLmRlc2NyaXB0aW9uLnByb3Rv",
            "qgIFY2hhdHNiBnByb3RvMw=="));
      // Only the enum type is registered: there are no dependencies and no message types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[0],
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsPremiumType) }, null));
    }
    #endregion
  }
  #region Enums
  /// <summary>
  ///  Enum defined for the premium types. Possibility, that the users can be use for some
  ///  map object as well.
  ///  * *
  /// </summary>
  public enum ChsPremiumType {
    /// <summary>
    /// Zero is the default, so a field holding UNKNOWN_PREMIUM_TYPE is treated as unset and is not
    /// serialized.
    /// </summary>
    [pbr::OriginalName("UNKNOWN_PREMIUM_TYPE")] UNKNOWN_PREMIUM_TYPE = 0,
    [pbr::OriginalName("SILVER")] Silver = 1,
    [pbr::OriginalName("GOLD")] Gold = 2,
  }

  #endregion
}

#endregion Designer generated code
