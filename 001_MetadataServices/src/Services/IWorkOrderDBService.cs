/*
 * Persists work orders, their images and templates; list fetches filter by system type name, and
 * work orders carry an active status that can be set per id.
 */
using Common.Models;
using System;
using System.Collections.Generic;

namespace MetadataServices.Services
{
    public interface IWorkOrderDBService
    {
        void AddWorkOrderRecordToDB(WorkOrder workOrder);

        bool AddImageRecordToDB(WorkOrderImage workOrderImage);

        void UpdateWOLastModifiedDate(string workOrderId, DateTime lastModifiedDate);
        List<WorkOrderImage> FetchImagesFromDB(string systemTypeName);
        /// <summary>
        /// activateWO is true when callers leave it out.
        /// </summary>
        List<WorkOrder> FetchWorkOrdersFromDB(string systemTypeName, bool activateWO = true);
        List<WorkOrderTemplate> FetchTemplatesFromDB(string systemTypeName);
        string AddTemplateRecordToDB(WorkOrderTemplate newWorkOrderTemplate);
        void DeleteTemplate(string templateName);
        List<string> GetAllImages(string WOID, List<string> imageNames);
        void DeleteWorkorder(string WOID);
        void DeleteImage(string IName);
        bool IsWorkOrderPresent(string woId);
        /// <summary>
        /// Takes no id and so works on all work orders at once, while SetActiveWorkOrderStatus
        /// takes one.
        /// </summary>
        void SetAllWorkOrdersStatusAsInActive();
        void SetActiveWorkOrderStatus(string WOID);
    }
}
