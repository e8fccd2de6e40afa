/*
 * Carries the whole Excel import wizard's state as one serializable object: the four step objects,
 * a return URL, a portal id and a confirmation flag per step.
 */
using System;

namespace ZalneLix.SEO.URLProvider.Utils.Import
{
    [Serializable()]
    public class ImportExcelWizardController
    {
        /// <summary>
        /// Creating every step up front means Step1 to Step4 are never null after construction,
        /// while the flags start false and PortalID starts at 0.
        /// </summary>
        public ImportExcelWizardController()
        {
            Step1 = new ImportExcelStep1();
            Step2 = new ImportExcelStep2();
            Step3 = new ImportExcelStep3();
            Step4 = new ImportExcelStep4();
        }

        public ImportExcelStep1 Step1 { get; set; }

        public ImportExcelStep2 Step2 { get; set; }

        public ImportExcelStep3 Step3 { get; set; }

        public ImportExcelStep4 Step4 { get; set; }


        public string ReturnUrl { get; set; }

        public int PortalID { get; set; }

        public Boolean IsStep1Confirmed { get; set; }

        public Boolean IsStep2Confirmed { get; set; }

        public Boolean IsStep3Confirmed { get; set; }

        public Boolean IsStep4Confirmed { get; set; }

    }
}
