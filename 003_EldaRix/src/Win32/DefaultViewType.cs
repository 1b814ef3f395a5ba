namespace EldaRix.Win32
{
   /// <summary>
   /// Values equal FolderViewMode members; Tiles is 0x702E, which FolderViewMode names Title.
   /// </summary>
   public enum DefaultViewType
   {
      Icons      = 0x7029, /* same as FVM_ICON  */
      List       = 0x702B, /* same as FVM_LIST  */
      Details    = 0x702C, /* same as FVM_DETAILS */
      Thumbnails = 0x702D, /* same as FVM_THUMBNAIL */
      Tiles      = 0x702E, /* same as FVM_TILE */
   }
}
