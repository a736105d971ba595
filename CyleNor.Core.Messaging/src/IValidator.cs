using System.Windows.Forms;

namespace CyleNor.Core.Messaging
{
  public interface IValidator
	{
    /// <summary>	
    /// the mask used to render the edit box   
    /// </summary>
    string Mask { get; }

    /// <summary>	
    /// Tells the Buttonbar to show the character value or the imperial characters
    /// associated with the keys passed in	
    /// </summary>
    bool IsImperialNumber { get ; }
    
    /// <summary>	
    /// validate the userInput   
    /// </summary>
    bool Validate(string p_UserInput);    

    /// <summary>	
    /// Checks appropriate characters and adjusts position   
    /// </summary>
    bool PreValidate(char p_PressedKey, 
                      string p_UserInput,
                      ref int p_SelStart,
                      ref int p_SelLength,
                      out string p_TextOut);

    /// <summary>	
    /// Handles a click on the decimal separator and adjusts position   
    /// </summary>
    void DecimalSeparatorClicked(string p_UserInput, ref int p_SelStart, ref int p_SelLength);

    /// <summary>
    /// Returns the error message which can be used to report invalid values to the user via OSD
    /// </summary>
    string GetErrorMessage();
  }
}
