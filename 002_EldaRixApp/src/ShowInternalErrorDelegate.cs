namespace EldaRix.App
{
  #region DELEGATES

  /// <summary>
  /// Shows an internal error message.
  /// </summary>
  public delegate void ShowInternalErrorDelegate(string message);

  /// <summary>
  /// Defines a  method that displays one of the standard messages defined in StandardUserMessage.
  /// </summary>
  /// <param name="message">The StandardUserMessage to be displayed.</param>
  /// <param name="information">An optional argument, to be used in the message if specified e.g. as a
  /// way of explaining an error.</param>
  public delegate UserMessageResponse ShowStandardUserMessageDelegate(StandardUserMessage message, string information);

  /// <summary>
  /// Defines any method of display of a message to the user. This should be configured to provide
  /// a MessageBox, a callback to some other program, or parsing to a host application, using the arguments
  /// provided. 
  /// </summary>
  /// <param name="header">Contains header text to be displayed for the message</param>
  /// <param name="information">Contains explanatory text to be displayed for the user</param>
  /// <param name="message">Gives the specific message recorded, such as an internal error message; generally for developer use only</param>
  /// <param name="type">Encodes display options (flags) explaining how the message is to be displayed</param>
  public delegate UserMessageResponse ShowUserMessageDelegate(string header, string information, string message, UserMessageType type);
  #endregion

}
