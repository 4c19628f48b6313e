/*
 * Holds ten integer progress values, one each for storage, two XMC targets and seven PMUs, and
 * each raises change notification when set. CheckingProgressBars advances all of them together in
 * steps of ten, with a one-second pause between steps, so bound progress bars move in lockstep.
 */
namespace EvsaNia.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Applications.Core;

    public class MasterProgress : ViewModel
    {
        private int storageMasterProgress;

        public int StorageMasterProgress
        {
            get => storageMasterProgress;
            set => SetPropertyValue(ref storageMasterProgress, value);
        }

        private int xMC4400MasterProgress;

        public int XMC4400MasterProgress
        {
            get => xMC4400MasterProgress;
            set => SetPropertyValue(ref xMC4400MasterProgress, value);
        }

        private int xMC1404MasterProgress;

        public int XMC1404MasterProgress
        {
            get => xMC1404MasterProgress;
            set => SetPropertyValue(ref xMC1404MasterProgress, value);
        }

        private int pMU1MasterProgress;

        public int PMU1MasterProgress
        {
            get => pMU1MasterProgress;
            set => SetPropertyValue(ref pMU1MasterProgress, value);
        }

        private int pMU2MasterProgress;

        public int PMU2MasterProgress
        {
            get => pMU2MasterProgress;
            set => SetPropertyValue(ref pMU2MasterProgress, value);
        }

        private int pMU3MasterProgress;

        public int PMU3MasterProgress
        {
            get => pMU3MasterProgress;
            set => SetPropertyValue(ref pMU3MasterProgress, value);
        }

        private int pMU4MasterProgress;

        public int PMU4MasterProgress
        {
            get => pMU4MasterProgress;
            set => SetPropertyValue(ref pMU4MasterProgress, value);
        }

        private int pMU5MasterProgress;

        public int PMU5MasterProgress
        {
            get => pMU5MasterProgress;
            set => SetPropertyValue(ref pMU5MasterProgress, value);
        }

        private int pMU6MasterProgress;

        public int PMU6MasterProgress
        {
            get => pMU6MasterProgress;
            set => SetPropertyValue(ref pMU6MasterProgress, value);
        }

        private int pMU7MasterProgress;

        public int PMU7MasterProgress
        {
            get => pMU7MasterProgress;
            set => SetPropertyValue(ref pMU7MasterProgress, value);
        }

        /// <summary>
        /// The loop is driven only by StorageMasterProgress, which is reset to 0 first. It then
        /// takes the values 10, 20, up to 100, so the body runs ten times and the call lasts about
        /// ten seconds. The other nine values are not reset, so each gains 100 in total. From a
        /// start of 0 they end at 100, and from a start of 30 they end at 130.
        /// </summary>
        public async Task CheckingProgressBars()
        {
            StorageMasterProgress = 0;
            while (StorageMasterProgress < 100)
            {
                StorageMasterProgress += 10;
                XMC4400MasterProgress += 10;
                XMC1404MasterProgress += 10;
                PMU1MasterProgress += 10;
                PMU2MasterProgress += 10;
                PMU3MasterProgress += 10;
                PMU4MasterProgress += 10;
                PMU5MasterProgress += 10;
                PMU6MasterProgress += 10;
                PMU7MasterProgress += 10;
                // Task.Delay waits without blocking, so the caller's thread stays free between
                // steps. After the await, the method resumes on the captured context if there is
                // one.
                await Task.Delay(1000);
            }
        }
    }
}
