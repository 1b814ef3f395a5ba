/*
 * Messages sent to a Win32 common file dialog, counted up from 0x0400.
 */
namespace EldaRix.Win32
{
   public enum DialogChangeProperties : int 
   {
      /// <summary>
      /// CDM_FIRST and CDM_GETSPEC share the value 1124, so both names stand for one message.
      /// </summary>
      CDM_FIRST          = (0x0400 + 100),
      CDM_GETSPEC        = (0x0400 + 100),
      CDM_GETFILEPATH    = (0x0400 + 101),
      CDM_GETFOLDERPATH  = (0x0400 + 102),
      CDM_GETFOLDERIDLIST= (0x0400 + 103),
      CDM_SETCONTROLTEXT = (0x0400 + 104),
      CDM_HIDECONTROL    = (0x0400 + 105),
      CDM_SETDEFEXT      = (0x0400 + 106)  /* Set the default extension */
   }
}
