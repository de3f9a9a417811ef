/*
 * Flag values; UpdatedContent is 4|2 = 6, so it includes ModifyExistingContent.
 */
using System;

namespace JetBrains.Annotations
{
  [Flags]
  internal enum CollectionAccessType
  {
    None = 0,
    
    Read = 1,
    
    ModifyExistingContent = 2,
    
    UpdatedContent = 4 | ModifyExistingContent,
  }
}
