/*
 * Holds an object's grade and the kind of material it produces, 0 for coin and 1 for prayer;
 * GetMaterialType returns the stored byte as an int.
 */
namespace JinjaW {
  /// <summary>
  /// オブジェクトのグレードと生み出す素材の種類
  /// </summary>
  public class MaterialOriginGrowth {
    public const int MATERIAL_TYPE_COIN = 0;
    public const int MATERIAL_TYPE_PRAYER = 1;
    public byte grade;
    public byte materialType;
    /// <summary>素材の種類（コイン・祈り）を返す</summary>
    public int GetMaterialType() {
      return materialType;
    }
  }
}
