/*
 * Carries the plug rules import wizard's state as one serializable object: the four step objects,
 * a return URL and a confirmation flag per step. Unlike the Excel wizard, it keeps no portal id.
 */
using System;

namespace ZalneLix.SEO.URLProvider.Utils.Import
{
    [Serializable()]
    public class ImportPlugRulesWizardController
    {
        /// <summary>
        /// Every step object is created here, so Step1 to Step4 are usable at once; all
        /// confirmation flags start false.
        /// </summary>
        public ImportPlugRulesWizardController()
        {
            Step1 = new ImportPlugRulesStep1();
            Step2 = new ImportPlugRulesStep2();
            Step3 = new ImportPlugRulesStep3();
            Step4 = new ImportPlugRulesStep4();
        }

        public ImportPlugRulesStep1 Step1 { get; set; }

        public ImportPlugRulesStep2 Step2 { get; set; }

        public ImportPlugRulesStep3 Step3 { get; set; }

        public ImportPlugRulesStep4 Step4 { get; set; }


        public string ReturnUrl { get; set; }

        public Boolean IsStep1Confirmed { get; set; }

        public Boolean IsStep2Confirmed { get; set; }

        public Boolean IsStep3Confirmed { get; set; }

        public Boolean IsStep4Confirmed { get; set; }

    }
}
