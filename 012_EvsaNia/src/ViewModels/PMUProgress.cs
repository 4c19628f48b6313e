/*
 * Holds one bindable progress row for a named module, with a separate progress value for each of
 * seven PMUs. Every setter routes through the inherited SetPropertyValue with its own property
 * name.
 */
using Applications.Core;
using System.Security.Principal;

namespace EvsaNia.ViewModels
{
    public class PMUProgress:ViewModel
    {
        /// <summary>
        /// Sets the name through its property, so the name change goes through SetPropertyValue
        /// like any later change; all seven progress values start at 0.
        /// </summary>
        public PMUProgress(string moduleName)
        {
            ModuleName = moduleName;
        }

        private string moduleName;
        private int pMU1Progress;
        private int pMU2Progress;
        private int pMU3Progress;
        private int pMU4Progress;
        private int pMU5Progress;
        private int pMU6Progress;
        private int pMU7Progress;

        public string ModuleName
        {
            get => moduleName; set
            {
                SetPropertyValue(ref moduleName, value, true, nameof(ModuleName));
            } }
        /// <summary>
        /// PMU1Progress to PMU7Progress follow one pattern, each stored as a plain int with no
        /// range check in this class.
        /// </summary>
        public int PMU1Progress
        {
            get => pMU1Progress; set
            {
                SetPropertyValue(ref pMU1Progress, value, true, nameof(PMU1Progress));
            } }
        public int PMU2Progress
        {
            get => pMU2Progress; set
            {
                SetPropertyValue(ref pMU2Progress, value, true, nameof(PMU2Progress));
            } }
        public int PMU3Progress
        {
            get => pMU3Progress; set
            {
                SetPropertyValue(ref pMU3Progress, value, true, nameof(PMU3Progress));
            } }
        public int PMU4Progress
        {
            get => pMU4Progress; set
            {
                SetPropertyValue(ref pMU4Progress, value, true, nameof(PMU4Progress));
            } }
        public int PMU5Progress
        {
            get => pMU5Progress; set
            {
                SetPropertyValue(ref pMU5Progress, value, true, nameof(PMU5Progress));
            } }
        public int PMU6Progress
        {
            get => pMU6Progress; set
            {
                SetPropertyValue(ref pMU6Progress, value, true, nameof(PMU6Progress));
            } }
        public int PMU7Progress
        {
            get => pMU7Progress; set
            {
                SetPropertyValue(ref pMU7Progress, value, true, nameof(PMU7Progress));
            } }

    }
}
