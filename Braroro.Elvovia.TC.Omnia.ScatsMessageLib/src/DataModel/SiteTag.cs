/*
 * Site id with a 32-bit tag id and optional extra tag bytes.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
  public class SiteTag
  {
    public ushort SiteId { get; set; }
    public uint TagId { get; set; }
    public byte[] ExtendingTagData { get; set; }
  }
}
