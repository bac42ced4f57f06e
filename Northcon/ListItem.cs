/*
 * Label and code pair whose ToString shows the label in list controls.
 */
namespace Northcon {
  public class ListItem {
    public string Label { get; set; }
    public string Code { get; set; }
    public override string ToString() {
      return Label;
    }
  }
}
