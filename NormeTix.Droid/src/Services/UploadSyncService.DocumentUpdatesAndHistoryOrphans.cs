/*
 * Sends local documents, document join rows and workflow item histories to the synchronisation web
 * service through the shared SendData helper. Each Update method gives SendData the list and a
 * lambda that calls the matching InsertUpdate web method with the current web-service credentials.
 * Documents also get follow-up lambdas that move references from a document's old ID to the ID the
 * service returns. Join rows and histories get OrphanCheck passes, each supplying a foreign-key
 * getter, a setter, the parent's UniqueID and a repository lookup by that UniqueID. All of these
 * methods use the sync client, credentials and repository fields of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.Res;
using NormeTix.Data.Repository;
using NormeTix.Droid.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Droid.Services
{
    public partial class UploadSyncService : IUploadSyncService
    {
        /// <summary>
        /// Runs one OrphanCheck over the histories, with the parent chosen by SourceTableName. The
        /// ID to keep in step is SourceTableID and the key to search by is SourceTableUniqueID.
        /// </summary>
        private async Task OrphanCheckHistories(List<WorkflowItemHistory> list)
        {
            await OrphanCheck<WorkflowItemHistory, ITable>(list,
                wih => wih.SourceTableID,
                (wih, sourceTableId) => { wih.SourceTableID = sourceTableId; },
                wih => wih.SourceTableUniqueID,
                async (wih, uniqueId) =>
                {
                    // Only these four names are matched, and the match is exact and
                    // case-sensitive. "Job", "Inspection", "CapitalWork" and "CapitalWorkTask"
                    // each search their own repository by UniqueID, and each result is returned as
                    // ITable.
                    switch (wih.SourceTableName)
                    {
                        case "Job":
                            return await jobRepository.FindAsync(j => j.UniqueID == uniqueId);
                        case ("Inspection"):
                            return await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId);
                        case ("CapitalWork"):
                            return await capitalWorkRepository.FindAsync(cw => cw.UniqueID == uniqueId);
                        case ("CapitalWorkTask"):
                            return await capitalWorkTaskRepository.FindAsync(cwt => cwt.UniqueID == uniqueId);
                        // Any other SourceTableName, null included, gives no parent for that
                        // history.
                        default:
                            return null;
                    }
                }
            );
        }


        #region Documents

        /// <summary>
        /// Sends documents, then updates every reference to each document's old ID.
        /// </summary>
        private Task UpdateDocuments(List<Document> list)
        {
            // The six (oldId, newData) lambdas update the six join tables: CapitalWork,
            // CapitalWorkTask, Contract, Asset, Job and Inspection. Each one selects the rows
            // matching "DocumentID={oldId}" and sets their DocumentID to newData.ID. For example,
            // if local document 7 comes back with ID 1042, every join row with DocumentID=7 gets
            // 1042.
            return SendData(list,
                (Document dataItem, SynchronisationWS.Document serviceItem) => sync.InsertUpdateDocument(credentials.GetWebserviceCredentials(),
                    serviceItem),
                (int oldId, SynchronisationWS.Document newData) => UpdateChildren<CapitalWorkDocument>(capitalWorkDocumentRepository,
                    "CapitalWorkDocument", $"DocumentID={oldId}", child => { child.DocumentID = newData.ID; }),
                (int oldId, SynchronisationWS.Document newData) => UpdateChildren<CapitalWorkTaskDocument>(capitalWorkTaskDocumentRepository,
                    "CapitalWorkTaskDocument", $"DocumentID={oldId}", child => { child.DocumentID = newData.ID; }),
                (int oldId, SynchronisationWS.Document newData) => UpdateChildren<ContractDocument>(contractDocumentRepository,
                    "ContractDocument", $"DocumentID={oldId}", child => { child.DocumentID = newData.ID; }),
                (int oldId, SynchronisationWS.Document newData) => UpdateChildren<AssetDocument>(assetDocumentRepository,
                    "AssetDocument", $"DocumentID={oldId}", child => { child.DocumentID = newData.ID; }),
                (int oldId, SynchronisationWS.Document newData) => UpdateChildren<JobDocument>(jobDocumentRepository,
                    "JobDocument", $"DocumentID={oldId}", child => { child.DocumentID = newData.ID; }),
                (int oldId, SynchronisationWS.Document newData) => UpdateChildren<InspectionDocument>(inspectionDocumentRepository,
                    "InspectionDocument", $"DocumentID={oldId}", child => { child.DocumentID = newData.ID; }),
                full =>
                {
                    // Documents refer to other documents through SourceDocumentID. The predicate
                    // says a document is the child of the one whose _id equals its
                    // SourceDocumentID.
                    SortSelfReferencing(full, new List<Func<Document, Document, bool>>
                    {
                        (child, parent) => child.SourceDocumentID == parent._id
                    });
                },
                (docs, originalId, newId) =>
                {
                    // After the document's own ID is renamed, any document whose SourceDocumentID
                    // still holds the original ID is moved to the new one. In the earlier example,
                    // a copy with SourceDocumentID 7 ends up with 1042. Without this step the copy
                    // would point at an ID that no longer exists.
                    RenameDocument(docs, originalId, newId);
                    docs.Where(doc => doc.SourceDocumentID == originalId).ToList().ForEach(doc => doc.SourceDocumentID = newId);
                },
                async (doc, uniqueId) => await documentRepository.FindAsync(d => d.UniqueID == uniqueId));
        }

        #region ContractDocument

        /// <summary>
        /// Contract document rows are only sent. There is no orphan check and no follow-up step, so
        /// their DocumentID is whatever the document pass set in the join table.
        /// </summary>
        private Task UpdateContractDocuments(List<ContractDocument> list)
        {
            return SendData(list,
                (ContractDocument dataItem, SynchronisationWS.ContractDocument serviceItem) => sync.InsertUpdateContractDocument(credentials.GetWebserviceCredentials(),
                    serviceItem));
        }

        #endregion ContractDocument

        #region CapitalWorkDocument

        private Task UpdateCapitalWorkDocuments(List<CapitalWorkDocument> list)
        {
            // Capital work document rows get one orphan check, against Document. DocumentID is
            // kept in step with the document found by DocumentUniqueID.
            return SendData(list,
                (CapitalWorkDocument dataItem, SynchronisationWS.CapitalWorkDocument serviceItem) => sync.InsertUpdateCapitalWorkDocument(credentials.GetWebserviceCredentials(),
                    serviceItem),
                async cwDocs => await OrphanCheck<CapitalWorkDocument, Document>(cwDocs,
                    cwDoc => cwDoc.DocumentID, (cwDoc, docId) => { cwDoc.DocumentID = docId; },
                    cwDoc => cwDoc.DocumentUniqueID,
                    async (cwDoc, uniqueId) => await documentRepository.FindAsync(doc => doc.UniqueID == uniqueId)));
        }

        #endregion CapitalWorkDocument

        #region CapitalWorkTaskDocument

        /// <summary>
        /// Capital work task document rows follow the same pattern: one check on DocumentID,
        /// resolved through DocumentUniqueID in the document repository.
        /// </summary>
        private Task UpdateCapitalWorkTaskDocuments(List<CapitalWorkTaskDocument> list)
        {
            return SendData(list,
                (CapitalWorkTaskDocument dataItem, SynchronisationWS.CapitalWorkTaskDocument serviceItem) => sync.InsertUpdateCapitalWorkTaskDocument(credentials.GetWebserviceCredentials(),
                    serviceItem),
                async cwtDocs => await OrphanCheck<CapitalWorkTaskDocument, Document>(cwtDocs,
                    ctd => ctd.DocumentID, (ctd, docId) => { ctd.DocumentID = docId; },
                    ctd => ctd.DocumentUniqueID,
                    async (cwtDoc, uniqueId) => await documentRepository.FindAsync(doc => doc.UniqueID == uniqueId)));
        }

        #endregion CapitalWorkTaskDocument

        #region AssetDocument

        /// <summary>
        /// Asset document rows have two parents, so they get two orphan checks.
        /// </summary>
        private Task UpdateAssetDocuments(List<AssetDocument> list)
        {
            return SendData(list,
                (AssetDocument dataItem, SynchronisationWS.AssetDocument serviceItem) => sync.InsertUpdateAssetDocument(credentials.GetWebserviceCredentials(),
                    serviceItem),
                async aDocs =>
                {
                    // The Document check comes first. The second check then runs on the same list
                    // after this one's task has finished.
                    await OrphanCheck<AssetDocument, Document>(aDocs,
                        aDoc => aDoc.DocumentID, (aDoc, docId) => { aDoc.DocumentID = docId; },
                        aDoc => aDoc.DocumentUniqueID,
                        async (aDoc, uniqueId) => await documentRepository.FindAsync(doc => doc.UniqueID == uniqueId));
                    // Next, AssetID is resolved from AssetUniqueID through the asset repository.
                    await OrphanCheck<AssetDocument, Asset>(aDocs,
                        aDoc => aDoc.AssetID, (aDoc, assetId) => { aDoc.AssetID = assetId; },
                        aDoc => aDoc.AssetUniqueID,
                        async (aDoc, uniqueId) => await assetRepository.FindAsync(asset => asset.UniqueID == uniqueId));
                });
        }

        #endregion AssetDocument

        #region JobDocument

        /// <summary>
        /// Job document rows are checked against their Document first and then against their Job.
        /// </summary>
        private Task UpdateJobDocuments(List<JobDocument> list)
        {
            return SendData(list,
                (JobDocument dataItem, SynchronisationWS.JobDocument serviceItem) => sync.InsertUpdateJobDocument(credentials.GetWebserviceCredentials(),
                    serviceItem),
                async jDocs =>
                {
                    await OrphanCheck<JobDocument, Document>(jDocs,
                        jDoc => jDoc.DocumentID, (jDoc, docId) => { jDoc.DocumentID = docId; },
                        jDoc => jDoc.DocumentUniqueID,
                        async (jDoc, uniqueId) => await documentRepository.FindAsync(doc => doc.UniqueID == uniqueId));
                    // JobID is resolved from JobUniqueID through the job repository, after the
                    // Document pass has finished.
                    await OrphanCheck<JobDocument, Job>(jDocs,
                        jDoc => jDoc.JobID, (jDoc, jobId) => { jDoc.JobID = jobId; },
                        jDoc => jDoc.JobUniqueID,
                        async (jDoc, uniqueId) => await jobRepository.FindAsync(job => job.UniqueID == uniqueId));
                });
        }

        #endregion JobDocument

        #region InspectionDocument

        /// <summary>
        /// Inspection document rows are checked against their Document first and then against their
        /// Inspection.
        /// </summary>
        private Task UpdateInspectionDocuments(List<InspectionDocument> list)
        {
            return SendData(list,
                (InspectionDocument dataItem, SynchronisationWS.InspectionDocument serviceItem) => sync.InsertUpdateInspectionDocument(credentials.GetWebserviceCredentials(),
                    serviceItem),
                async iDocs =>
                {
                    await OrphanCheck<InspectionDocument, Document>(iDocs,
                        iDoc => iDoc.DocumentID, (iDoc, docId) => { iDoc.DocumentID = docId; },
                        iDoc => iDoc.DocumentUniqueID,
                        async (iDoc, uniqueId) => await documentRepository.FindAsync(doc => doc.UniqueID == uniqueId));
                    // InspectionID is resolved from InspectionUniqueID through the inspection
                    // repository. This repository is also the one OrphanCheckHistories uses for
                    // "Inspection" entries.
                    await OrphanCheck<InspectionDocument, Inspection>(iDocs,
                        iDoc => iDoc.InspectionID, (iDoc, inspectionId) => { iDoc.InspectionID = inspectionId; },
                        iDoc => iDoc.InspectionUniqueID,
                        async (iDoc, uniqueId) => await inspectionRepository.FindAsync(i => i.UniqueID == uniqueId));
                });
        }

        #endregion InspectionDocument

        #endregion Documents
    }
}
