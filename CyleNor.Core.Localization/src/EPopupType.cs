/*
 * Lists the kinds of popup. Values follow declaration order, starting with Error as zero.
 */
namespace CyleNor.Core.Localization
{
  public enum EPopupType
  {
    Error,     
    Flash,     
    Advice,   
    Confirm,  
    List,
    Data,
    Assistant,
    Slider,
    GList
  }
}
