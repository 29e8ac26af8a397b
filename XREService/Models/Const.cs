/*
 * Bit-flag enumerations for plug-in capabilities. Static flags say what a plug-in or exporter
 * supports, and dynamic flags cover matte types and open-end export. The mask members combine the
 * bits that are valid for each version.
 */
using System;

namespace XREService.Models
{
	[Flags]
	internal enum CtsPlugInStaticCaps : Int32
    {
        /// <summary>
        /// Zero means no capability bit is set.
        /// </summary>
        CtsPlugInStaticCapsNothing				= 0,
        CtsPlugInStaticCapsVideoSupport			= 0x0001,
        CtsPlugInStaticCapsAudioSupport			= 0x0002,
        CtsPlugInStaticCapsAlphaChannelSupport	= 0x0004,
        CtsPlugInStaticCaps10bitSupport			= 0x0008,
        CtsPlugInStaticCapsInvisible			= 0x0010,

        CtsPlugInStaticCapsHasSetup				= 0x0020,
        CtsPlugInStaticCapsHasRestoreOffline	= 0x0040,

        /// <summary>
        /// Exporter-specific bits start at 0x0400, and bits 0x80 to 0x200 are not assigned.
        /// </summary>
        CtsPlugInStaticExporterCapsCanImport	= 0x0400,
        CtsPlugInStaticExporterCapsShowProgress	= 0x0800,
        CtsPlugInStaticExporterCapsCanCreatePreset = 0x1000,
        CtsPlugInStaticExporterCapsNecessaryOpenSetup	= 0x2000,
        CtsPlugInStaticExporterCapsCanCreateWaveformCache = 0x4000,
        CtsPlugInStaticExporterCapsCanExportConversion = 0x8000,
        CtsPlugInStaticExporterCapsHasExtraInfo = 0x10000,
        CtsPlugInStaticExporterCapsCanUseExternalRenderingEngine = 0x20000,
        CtsPlugInStaticExporterCapsSuspendNotSupport = 0x40000,
        CtsPlugInStaticExporterCapsDualStreamSupport = 0x80000,
        CtsPlugInStaticExporterCapsSingleStreamNotSupport = 0x100000,
        CtsPlugInStaticExporterCapsHasStereoscopicCustomFilePathDialog	= 0x00200000,
        CtsPlugInStaticExporterCapsRoundOffFrame = 0x00400000,
        CtsPlugInStaticExporterCapsIgnoreRoundOffFrame	= 0x00800000,	
        CtsPlugInStaticExporterCapsForceUseXRE	= 0x01000000,
        CtsPlugInStaticExporterCapsOpenEndSupport = 0x02000000,
        CtsPlugInStaticExporterCapsGrowingExportSupport = 0x04000000,
        CtsPlugInStaticExporterCapsCaptions = 0x08000000,
        
		/// <summary>
		/// 0x07FFFC7F covers bits 0x01 to 0x40 and 0x400 to 0x04000000, so it includes every flag
		/// above up to GrowingExportSupport; AND-ing a value with it drops Captions and the
		/// unassigned 0x80 to 0x200 bits.
		/// </summary>
		CtsPlugInStaticExporterCapsMask_v1		= 0x07FFFC7F,
        
		/// <summary>
		/// v1_1 adds bit 0x08000000 (Captions) to the v1 mask; Current has the same value, so it
		/// aliases v1_1.
		/// </summary>
		CtsPlugInStaticExporterCapsMask_v1_1	= 0x0FFFFC7F,
        CtsPlugInStaticExporterCapsMask_Current	= 0x0FFFFC7F,
    };

    [Flags]
    internal enum CtsPlugInDynamicCaps : Int32
    {
        CtsPlugInDynamicCapsNothing			= 0,
        CtsPlugInDynamicCapsStraightMatteSupport		= 0x0001,
        CtsPlugInDynamicCapsPremultipliedMatteSupport	= 0x0002,
        CtsPlugInDynamicExporterCapsCanOpenEndExport	= 0x00000400,
        /// <summary>
        /// 0x403 is StraightMatteSupport | PremultipliedMatteSupport | CanOpenEndExport; Current
        /// has the same value.
        /// </summary>
        CtsPlugInDynamicExporterCapsMask_v1				= 0x00000403,
        CtsPlugInDynamicExporterCapsMask_Current		= 0x00000403,
    };
}
