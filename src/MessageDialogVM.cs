/*
 * Holds a message dialog's title, message and footer text plus one confirm button; the dialog
 * starts hidden and the button's command hides it again.
 */
using Talmero.App;

public class MessageDialogVM : TalmeroViewModel
{
    /// <summary>
    /// 返回按钮执行命令 
    /// </summary>
    private ICommand CommandFuncReturn()
    {
        return new ActionCommand(OnButtonClickedReturn);
    }
    
    public readonly TalmeroTextVM TitleVM=new TalmeroTextVM{Text = StringTables.StringTable.GetString400()};//标题
    public readonly TalmeroTextVM MessageVM=new TalmeroTextVM{Text = StringTables.StringTable.GetString401()};
    public readonly TalmeroTextVM FooterVM=new TalmeroTextVM{Text = StringTables.StringTable.GetString402()};
    public readonly TalmeroButtonVM ConfirmButton = new TalmeroButtonVM();

    /// <summary>
    /// 初始值设置
    /// </summary>
     public MessageDialogVM()
    {
        Visible = false;
        // The button receives the factory method, not a command, so it obtains a fresh command by
        // calling CommandFuncReturn.
        ConfirmButton.clickCommandFunc = CommandFuncReturn;
    }
    /// <summary>
    /// 返回按钮点击的内容
    /// </summary>
    void OnButtonClickedReturn()
    {
        Visible = false;
    }
}
