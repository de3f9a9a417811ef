/*
 * Flags; Default combines Access, Assign and fixed-signature instantiation, 1|2|4 = 7, although it
 * is declared before them.
 */
using System;

namespace JetBrains.Annotations
{
  [Flags]
  internal enum ImplicitUseKindFlags
  {
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    Access = 1,
    
    Assign = 2,
    
    InstantiatedWithFixedConstructorSignature = 4,
    
    InstantiatedNoFixedConstructorSignature = 8,
  }
}
