/*
 * Defines argument holders for user and group events. Each one captures the User or Group passed
 * to its constructor and exposes it through a read-only property. None of them derives from
 * EventArgs, and each stores its values exactly as given, null included.
 */
using GarlaZa.Security;

namespace GarlaZa.Core.Modules
{
  public class RemoveUserEventArgs
  {
    private User     m_user;
    private bool m_permanentRemove;
          
    /// <summary>
    /// Both values are stored unchanged; PermanentRemove only reports back the flag given here.
    /// </summary>
    public RemoveUserEventArgs(User user, bool permanentRemove)
    {
      this.m_user = user;
      this.m_permanentRemove = permanentRemove;
    }
          
    public User User
    {
      get { return m_user; }
    }

    public bool PermanentRemove
    {
      get { return m_permanentRemove; }
    }
  }

  public class UpdateUserEventArgs
  {
    private User     m_user;
          
    public UpdateUserEventArgs(User user)
    {
      this.m_user = user;
    }
          
    public User User
    {
      get { return m_user; }
    }
  }
  
  public class RestoreUserEventArgs
  {
    private User     m_user;
          
    public RestoreUserEventArgs(User user)
    {
      this.m_user = user;
    }
          
    public User User
    {
      get { return m_user; }
    }
  }

  public class ChangeUserPasswordEventArgs
  {
    private User m_user;
    private string m_oldPassword;
      
    /// <summary>
    /// Keeps the previous password string exactly as passed in, next to the User object; neither is
    /// checked or altered.
    /// </summary>
    public ChangeUserPasswordEventArgs(User user, string oldPassword)
    {
      this.m_user = user;
      this.m_oldPassword = oldPassword;
    }
      
    public User User
    {
      get { return m_user; }
    }
      
    public string OldPassword
    {
      get { return m_oldPassword; }
    }
  }
      
  public class RemoveGroupEventArgs
  {
    private Group m_group;
      
    public RemoveGroupEventArgs(Group group)
    {
      this.m_group = group;
    }
      
    public Group Group
    {
      get { return m_group; }
    }
  }
      
  public class CreateGroupEventArgs
  {
    private Group m_group;
      
    public CreateGroupEventArgs(Group group)
    {
      this.m_group = group;
    }
      
    public Group Group
    {
      get { return m_group; }
    }
  }
      
  public class CreateUserEventArgs
  {
    private User m_user;
          
    public CreateUserEventArgs(User user)
    {
      this.m_user = user;
    }
          
    public User User
    {
      get { return m_user; }
    }
  }
}
