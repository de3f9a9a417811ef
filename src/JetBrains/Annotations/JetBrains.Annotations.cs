using System;
namespace JetBrains.Annotations {

  /// <summary>
  /// MVC Razor view attribute, which indicates the usage of the Razor <c>_Master.cshtml</c> page that is located
  /// in a specific area based on the value specified through backtick char.
  /// </summary>
  /// <example>
  /// For areas, provide the name as a value.  For Admin area, therefore provide: 
  /// <c>[AspMvcAreaMasterLocationFormat("`/Views/`{0}`.cshtml")]</c>
  /// </example>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly, AllowMultiple = true)]
  sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute {
    /// <summary>
    /// Initializes a new instance of the <see cref="AspMvcAreaMasterLocationFormatAttribute"/> class.
    /// </summary>
    /// <param name="format">
    /// The format.
    /// </param>
    public AspMvcAreaMasterLocationFormatAttribute([NotNull] string format) => Format = format;

    /// <summary>
    /// Set only by the constructor; the private setter keeps the value fixed once the attribute is
    /// built, and the constructor does not check for null despite the annotation.
    /// </summary>
    [NotNull] public string Format { get; private set; }
  }

  /// <summary>
  /// MVC Razor view attribute, which indicates the usage of a Razor Master page. 
  /// Allows inferring the Razor master page view link from the controller.
  /// </summary>
  /// <example>
  /// For Razor Master located in Views/MyControllerName/_MasterPage.shtml, 
  /// provide the "_MasterPage" name: <c>[AspMvcMasterLocationFormat("_MasterPage")]</c>
  /// </example>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Assembly, AllowMultiple = true)]
  sealed class AspMvcMasterLocationFormatAttribute : Attribute {
    /// <summary>
    /// Initializes a new instance of the <see cref="AspMvcMasterLocationFormatAttribute"/> class.
    /// </summary>
    /// <param name="format">
    /// The format.
    /// </param>
    public AspMvcMasterLocationFormatAttribute([NotNull] string format) => Format = format;

    /// <summary>
    /// Same rule as the area variant: assigned once in the constructor, with no null check at run
    /// time, so a null argument reaches this property unchanged.
    /// </summary>
    [NotNull] public string Format { get; private set; }
  }

  /// <summary>
  /// ASP.NET MVC attribute that indicates the usage of a Razor Master page.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  sealed class AspMvcMasterAttribute : Attribute {
  }
}
