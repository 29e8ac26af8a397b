namespace AssemblyDefinition
{
    internal class GlobalDefinition
    {
        protected const string _build_year = "2020";
        protected const string _build_month = "10";
        protected const string _build_day = "26";

        protected const string _filever_major = "9";
        protected const string _filever_minor = "5";
        protected const string _filever_revision = "4";
        protected const string _filever_build_number = "6706";

        protected const string _prodver_major = "9";
        protected const string _prodver_minor = "5";
        protected const string _prodver_revision = "4";
        protected const string _prodver_build_number = "6706";

        protected const string _this_year = "2020";
        protected const string _product_name = "EDIUS";
        /// <summary>
        /// The range is a fixed start year, a hyphen, then _this_year, so only _this_year changes
        /// the end year.
        /// </summary>
        protected const string str_copyright_year = "2018-" + _this_year;
        public const string company_name = "Contoso Media K.K.";
        /// <summary>
        /// All parts are const, so the concatenation is folded at compile time into a four-part
        /// "major.minor.revision.build" string.
        /// </summary>
        public const string file_version = _filever_major + "." + _filever_minor + "." + _filever_revision + "." + _filever_build_number;
        public const string product_name = _product_name;
        public const string product_version = _prodver_major + "." + _prodver_minor + "." + _prodver_revision + "." + _prodver_build_number;
        public const string legal_trademarks = _product_name + " is a registered trademark of " + company_name;
        public const string legal_copyright = @"Copyright (C) " + str_copyright_year + " " + company_name + " All rights reserved.";
        public const string file_description = LocalDefinition.description;
    }
}
