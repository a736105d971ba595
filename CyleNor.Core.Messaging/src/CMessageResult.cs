/*
 * Result objects that popups hand back. They all derive from an empty abstract base, so one
 * reference can carry any of them, and the receiver tests the concrete type to read the answer.
 * Each subclass takes its values in the constructor and exposes them as read-write properties, so
 * a holder can still change them later. Confirm results carry an EResultConfirm. Data, slider and
 * project results pair a value with an IsValid flag. Grid-params results carry a bool, list
 * results the chosen CMenuCommand, and GList results an integer.
 */
namespace CyleNor.Core.Messaging {
  /// <summary>
  /// Has no members; it serves only as the common type for the result classes below.
  /// </summary>
  public abstract class CMessageResult {}

  public class CMessageResultConfirm : CMessageResult {
    private EResultConfirm _Result;

    #region properties

    public EResultConfirm Result {
      get { return _Result; }
      set { _Result = value; }
    }
    #endregion properties

    public CMessageResultConfirm(EResultConfirm p_Result) {
      _Result = p_Result;
    }
  }

  public class CMessageResultData : CMessageResult {
    private string _UserInput;
    private bool _IsValid;

    #region properties

    public bool IsValid {
      get { return _IsValid; }
      set { _IsValid = value; }
    }

    public string UserInput {
      get { return _UserInput; }
      set { _UserInput = value; }
    }
    #endregion properties

    /// <summary>
    /// IsValid is whatever the creator passes, and nothing here checks UserInput against it, so a
    /// null or empty input can still be marked valid.
    /// </summary>
    public CMessageResultData(string p_UserInput, bool p_IsValid) {
      _UserInput = p_UserInput;
      _IsValid = p_IsValid;
    }
  }

  public class CMessageResultSlider : CMessageResult {
    private int _Value;
    private bool _IsValid;

    #region properties

    public bool IsValid {
      get { return _IsValid; }
      set { _IsValid = value; }
    }

    public int Value {
      get { return _Value; }
      set { _Value = value; }
    }

    #endregion properties

    /// <summary>
    /// Value is not range-checked; IsValid is the only signal of whether the caller should use it.
    /// </summary>
    public CMessageResultSlider(int p_Value, bool p_IsValid) {
      _Value = p_Value;
      _IsValid = p_IsValid;
    }
  }

  public class CMessageResultGridParamsConfirm : CMessageResult {
    private bool _Confirmation;

    #region properties

    public bool Confirmed {
      get { return _Confirmation; }
      set { _Confirmation = value; }
    }

    #endregion properties

    public CMessageResultGridParamsConfirm(bool p_Confirmation) {
      _Confirmation = p_Confirmation;
    }
  }

  public class CMessageResultList : CMessageResult {
    private CMenu _Menu;
    private CMenuCommand _SelectedMenuCommand;

    #region properties

    public CMenuCommand Result {
      get { return _SelectedMenuCommand; }
      set { _SelectedMenuCommand = value; }
    }

    #endregion properties

    public CMessageResultList(CMenu p_Menu, CMenuCommand p_SelectedMenuCommand) {
      _Menu = p_Menu;
      _SelectedMenuCommand = p_SelectedMenuCommand;
    }
  }

  public class CMessageResultGList : CMessageResult {
    private int _SelectedMenu;

    #region properties

    public int Result {
      get { return _SelectedMenu; }
      set { _SelectedMenu = value; }
    }



    #endregion properties

    /// <summary>
    /// Carries a plain integer rather than a command object, unlike CMessageResultList.Result.
    /// </summary>
    public CMessageResultGList(int p_Index) {
      _SelectedMenu = p_Index;
    }
  }

  public class CMessageResultProject : CMessageResult {
    private string _ProjectFolderName;
    private bool _IsValid;

    #region properties

    public string ProjectFolderName {
      get { return _ProjectFolderName; }
      set { _ProjectFolderName = value; }
    }


    public bool IsValid {
      get { return _IsValid; }
      set { _IsValid = value; }
    }
    #endregion properties

    /// <summary>
    /// Neither argument is checked, so a folder name can be null while IsValid is true.
    /// </summary>
    public CMessageResultProject(string p_ProjectFolderName, bool p_IsValid) {
      _ProjectFolderName = p_ProjectFolderName;
      _IsValid = p_IsValid;
    }
  }
}
