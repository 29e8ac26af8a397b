using System;

namespace AssemblyDefinition
{
  /// <summary>
  /// Per-assembly values; GlobalDefinition.file_description reads description from here, so
  /// changing it changes the file description text.
  /// </summary>
  internal class LocalDefinition
  {
    /*** This year of copyright ***/
    public const String copyright_year = "2018";

    /*** Explanation text about this product or assembly ***/
    public const String description = "XREService";
  }

  /// <summary>
  /// Shared version and legal strings. All members are const, so assemblies that use them hold
  /// copied values and must be rebuilt after a change.
  /// </summary>
  internal class GlobalDefinition
  {
    /*** This year of build ***/
    protected const String _build_year = "2020";
    protected const String _build_month = "10";
    protected const String _build_day = "26";

    /*** Version of file ***/
    protected const String _filever_major = "9";
    protected const String _filever_minor = "5";
    protected const String _filever_revision = "4";
    /// <summary>
    /// File version is built as major.minor.revision.build, giving "9.5.4.6706" with these values.
    /// </summary>
    protected const String _filever_build_number = "6706";

    /*** Version of product ***/
    protected const String _prodver_major = "9";
    protected const String _prodver_minor = "5";
    protected const String _prodver_revision = "4";
    /// <summary>
    /// Product version uses the same pattern and currently matches the file version; the two can be
    /// changed separately.
    /// </summary>
    protected const String _prodver_build_number = "6706";

    /*** This year of copyright ***/
    protected const String _this_year = "2020";

    /*** Product name ***/
    protected const String _product_name = "EDIUS";

    /** Copyright year */
    protected const String str_copyright_year = "2018-2020";

    /*** Name of company using this product ***/
    public const String company_name = "IxmeZo K.K.";

    /**** Version of file ***/
    public const String file_version = _filever_major + "." + _filever_minor + "." + _filever_revision + "." + _filever_build_number;

    /*** Version of product ***/
    public const String product_name = _product_name;
    /// <summary>
    /// Version parts concatenate as strings, so a part must not contain a dot or the result gains
    /// extra fields.
    /// </summary>
    public const String product_version = _prodver_major + "." + _prodver_minor + "." + _prodver_revision + "." + _prodver_build_number;

    /*** Trademarks and registation trademarks ***/
    public const String legal_trademarks = product_name + " is a registered trademark" + " of " + company_name;

    /*** Copyright ***/
    public const String legal_copyright = "Copyright (C) " + str_copyright_year + " " + company_name + " All rights reserved.";

    /*** Explanation text about this product or assembly ***/
    public const String file_description = LocalDefinition.description;
  }
}
