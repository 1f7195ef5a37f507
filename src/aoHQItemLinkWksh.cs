/*
 * Links local store items and item classes to matching records in an HQ database, in two stages.
 * With Function 0, PostAsync reads local rows into worksheet rows and gives each an Action: Add
 * when its lookup code is free in HQ, Link when an HQ match exists, and otherwise neither, with
 * the HQ code blanked. With any other Function, the save methods insert Add rows into HQ, copy
 * their dependent rows, and record a local-to-HQ link for every Add or Link row, all inside a
 * local transaction that wraps an HQ scope. Foreign keys are translated between the two databases
 * through StoreLinkCache. Progress goes to the worker, and cancellation returns null.
 */
using System;
using System.Collections.Generic;
using MELDADEX.APP.BO;
using MELDADEX.APP.Common;
using MELDADEX.APP.Core;
using MELDADEX.APP.DB;
using MELDADEX.Fashion.Common;
using MELDADEX.RMS.DB;
using MELDADEX.Fashion.DB;

namespace MELDADEX.Fashion.BO
{
    ///<summary>
    ///Use to work with HQ item link worksheet.
    ///</summary>
    public class aoHQItemLinkWksh : aoBase, IActionGet, IActionPostAsync
    {
        ///<summary>
        ///The constructor.
        ///</summary>
        ///<param name="ctx">The session context.</param>
        public aoHQItemLinkWksh(ISessionContext ctx) : base(ctx)
        { }

        ///<summary>
        ///Gets an HQ item link rule.
        ///</summary>
        ///<param name="key">The mode (0 for an item) and the lookup code, separated by a colon.</param>
        ///<param name="param">The HQ database parameter.</param>
        public object Get(string key, string param)
        {
            // An empty or null key returns null before any database is opened.
            if (string.IsNullOrEmpty(key)) { return null; }
            string[] keyParts = key.Split(':');
            // The key needs a mode and a code: "5" with no colon returns null. Parts after the
            // second are ignored.
            if (keyParts == null || keyParts.Length < 2) { return null; }
            // The HQ database named by param is opened; the lookups below run against it rather
            // than the default scope.
            SqlDatabaseScope scope = new SqlDatabase(param, "HQ").DefaultScope;
            doHQItemLink obj = DataAccess<doHQItemLink>();
            dorItemHQLink wkshItem = null;
            // Convert.ToInt32 throws on a non-numeric mode. "0:ABC" looks up item ABC; any other
            // number, such as "1:ABC", looks up a class.
            if (Convert.ToInt32(keyParts[0]) == 0)
            {
                wkshItem = obj.GetItem(scope, keyParts[1]);
            }
            else
            {
                wkshItem = obj.GetClass(scope, keyParts[1]);
            }
            if (wkshItem == null)
            {
                // When nothing matches, a fresh record carrying only the lookup code is returned
                // if the code passes TestUniqueCode; otherwise the result stays null.
                if (obj.TestUniqueCode(scope, keyParts[1]))
                {
                    wkshItem = new dorItemHQLink();
                    wkshItem.ItemLookupCode = keyParts[1];
                }
            }
            else
            {
                // An existing HQ row has its department and category rewritten to local IDs through the
                // store database's links before it is returned.
                StoreLinkCache linkCache = new StoreLinkCache(DefaultScope, false);
                wkshItem.DepartmentID = linkCache.GetLinkedId("Department", wkshItem.DepartmentID);
                wkshItem.CategoryID = linkCache.GetLinkedId("Category", wkshItem.CategoryID);
            }
            // Null means no match and a code that is not unique; a record with only ItemLookupCode
            // set means the code is free for a new HQ row.
            return wkshItem;
        }

        ///<exception cref="ValidationException"/>
        public object PostAsync(object rec, object query, string param, IActionWorker worker)
        {
            // The record is needed in both modes, but a query is needed only when reading
            // worksheets, because the save path never uses it.
            if (rec == null) { throw new ArgumentNullException("record"); }
            datHQItemLink record = (datHQItemLink)rec;
            if (record.Function == 0)
            {
                if (query == null) { throw new ArgumentNullException("query"); }
            }
            // Both branches share this HQ database: reads use its default scope, while saves open
            // a separate scope on it.
            SqlDatabase sqldb = new SqlDatabase(param, "HQ");

            //create item link upload worksheet 
            if (record.Function == 0)
            {
                //check if UPC is valid
                if (record.CheckUniqueItem)
                {
                    // The uniqueness check looks only at the first worksheet row's lookup code and
                    // returns the boxed bool from TestUniqueCode; with no rows it returns null.
                    if (record.Item == null || record.Item.Length == 0) { return null; }
                    doHQItemLink objDal = DataAccess<doHQItemLink>();
                    dorHQItemLink itemHQLink = record.Item[0];
                    return objDal.TestUniqueCode(DefaultScope, itemHQLink.ItemLookupCode);
                }
                //create item/class link upload worksheet
                else if (record.ItemMode)
                {
                    // query must be an rrTableQuery, or the cast throws. The default scope is
                    // passed first and the HQ scope second, and every helper relies on that order.
                    return ReadWorksheetItems((rrTableQuery)query, DefaultScope, sqldb.DefaultScope, worker);
                }
                else
                {
                    return ReadWorksheetClasses((rrTableQuery)query, DefaultScope, sqldb.DefaultScope, worker);
                }
            }
            //maintain HQ item link upload worksheet 
            else
            {
                // The save path nests the HQ scope inside a local transaction and commits HQ
                // first, then local. An exception, such as the ValidationException for a blank HQ
                // code, skips both Commit calls.
                dorHQItemLink[] items = null;
                using (SqlDatabaseScope ts = BeginTran())
                {
                    using (SqlDatabaseScope sc = sqldb.CreateScope(false))
                    {
                        if (record.ItemMode)
                        {
                            // Only the item save takes the store and the Parameter value; together
                            // they control the HQ worksheet built after the items are added.
                            items = SaveWorkingItems(record.Item, ts, sc, worker, record.StoreID, record.Parameter);
                        }
                        else
                        {
                            items = SaveWorkingClasses(record.Item, ts, sc, worker);
                        }
                        // Error rows come back before any write is made, so this commit then has
                        // nothing to save.
                        sc.Commit();
                    }
                    ts.Commit();
                }
                // Null means the save went through; a non-empty array lists the Add rows whose HQ
                // code is already taken.
                return items;
            }
        }

        private doaHQItemLink[] ReadWorksheetItems(rrTableQuery query, SqlDatabaseScope scope1, SqlDatabaseScope scope2,
            IActionWorker worker)
        {
            // Local items matching the query are read through the default scope. A null result is
            // passed straight back, so the caller gets null with no progress reported.
            dorItemHQLink[] items = doHQItemLink.SelectItem(scope1, query);
            if (items == null) { return null; }

            // Department and Category are preloaded because every HQ match below has both fields
            // remapped.
            StoreLinkCache linkCache = new StoreLinkCache(scope1, false);
            linkCache.PreloadLinks("Department");
            linkCache.PreloadLinks("Category");
            doHQItemLink objHQ = DataAccess<doHQItemLink>();
            doItem objItem = DataAccess<doItem>();
            List<doaHQItemLink> retValue = new List<doaHQItemLink>();
            doaHQItemLink worksheetObject, parentItem;
            dorItemHQLink hqRecord;
            dorItemHQLink currentItem;
            dorItemBase baseItem;
            //handles case that the same item exists on both worksheet and merchandise table
            //and the duplicate row has unique lookup code in HQ server
            Dictionary<string, int> claimedCodes = new Dictionary<string, int>();
            // Rows are keyed by local ID so the second pass can find a parent or tag-along item on
            // the worksheet; a later row with the same ID replaces an earlier one.
            Dictionary<int, doaHQItemLink> rowsById = new Dictionary<int, doaHQItemLink>();

            //work on worksheet items
            int progress = 0;
            int percentageDone;
            for (int i = 0; i < items.Length; i++)
            {
                // Cancellation drops every row built so far and returns null.
                if (worker.CancellationPending) { return null; }
                // Progress is reported only when the whole percentage changes. With 3 items it
                // reports 33, 66 and 100; with 1000 items it reports about once per ten rows.
                percentageDone = ((i + 1) * 100 / items.Length);
                if (progress != percentageDone)
                {
                    progress = percentageDone;
                    worker.ReportProgress(progress);
                }

                currentItem = items[i];
                //search if item lookup code exists in current item table
                hqRecord = objHQ.GetItem(scope2, currentItem.ItemLookupCode);
                // The HQ code starts as the local code, so an Add row proposes the same lookup
                // code in HQ.
                dorHQItemLink hqItem = new dorHQItemLink();
                hqItem.ID = currentItem.ID;
                hqItem.ItemLookupCode = currentItem.ItemLookupCode;
                hqItem.HQItemLookupCode = currentItem.ItemLookupCode;
                //handles case that both parent and tag along are not 0 
                if (currentItem.ParentItem != 0 && currentItem.TagAlongItem != 0)
                {
                    // Rank 2 marks an item with both a parent and a tag-along item, and Rank 1
                    // marks one with only one of them; an item with neither keeps the record's
                    // default Rank.
                    hqItem.Rank = 2;
                }
                else if (currentItem.ParentItem != 0 || currentItem.TagAlongItem != 0)
                {
                    hqItem.Rank = 1;
                }

                // No HQ row matches the code, so the item can only be added, and only if no
                // earlier worksheet row has claimed the code and HQ reports it unique.
                if (hqRecord == null)
                {
                    //if item is not working with same HQ id and unique code
                    if (!claimedCodes.ContainsKey(currentItem.ItemLookupCode) &&
                        objHQ.TestUniqueCode(scope2, currentItem.ItemLookupCode))
                    {
                        //add HQ item
                        hqItem.Action = HQItemLinkAction.Add;
                    }
                    else //resolve HQ item link conflict
                    {
                        // A blank HQ code marks a conflict, and Action is left as the new record
                        // set it. Two local rows with code "A" and no HQ match: the first gets Add
                        // and claims "A"; the second finds "A" claimed and gets a blank code.
                        hqItem.HQItemLookupCode = string.Empty;
                    }
                }
                else
                {
                    // HQ department and category IDs are rewritten to local IDs so the matched HQ
                    // row can be shown beside the local one.
                    hqRecord.DepartmentID = linkCache.GetLinkedId("Department", hqRecord.DepartmentID);
                    //resolve conflict
                    hqRecord.CategoryID = linkCache.GetLinkedId("Category", hqRecord.CategoryID);
                    //update HQ item
                    hqItem.Action = HQItemLinkAction.Link;
                    // HQID is kept so the save can link the local item to this HQ row without
                    // inserting anything.
                    hqItem.HQID = hqRecord.ID;
                }

                worksheetObject = new doaHQItemLink(hqItem);
                worksheetObject.Item = currentItem;
                worksheetObject.ItemHQ = hqRecord;
                retValue.Add(worksheetObject);
                // Rows are registered here in the first pass, so the second pass can look up
                // parents that appear later in the list.
                rowsById[hqItem.ID] = worksheetObject;

                // Link rows also claim their code, because HQItemLookupCode still holds the local
                // code; a later row with that code and no HQ match then gets a blank code.
                if (!string.IsNullOrEmpty(hqItem.HQItemLookupCode))
                {
                    claimedCodes[hqItem.HQItemLookupCode] = hqItem.ID;
                }
            }

            // Second pass: it runs only after every row is in rowsById, so a parent can be
            // found whether it sits before or after its child. A parent's Action is read as it
            // stands when the child is visited.
            foreach (doaHQItemLink workingObj in retValue)
            {
                if (workingObj.Item.ParentItem != 0)
                {
                    // parentItem is reused for both the parent and the tag-along lookups;
                    // TryGetValue sets it to null when the ID is not on the worksheet.
                    rowsById.TryGetValue(workingObj.Item.ParentItem, out parentItem);
                    if (parentItem == null)
                    {
                        // The parent is not on the worksheet, so its local base record is read.
                        // Only a parent found with HQID 0, meaning not linked, makes the child
                        // Ignore; a missing or linked parent leaves the child unchanged.
                        baseItem = objItem.GetBase(scope1, workingObj.Item.ParentItem, ItemUpdateMode);
                        if (baseItem != null && baseItem.HQID == 0)
                        {
                            //component, UNLK
                            workingObj.REC.SetParam((int)dorHQItemLink.Param.ParentItem);
                            // Outside parents also blank the child's HQ code, while parents on the
                            // worksheet set Ignore but keep the code.
                            workingObj.REC.Action = HQItemLinkAction.Ignore;
                            workingObj.REC.HQItemLookupCode = string.Empty;
                        }
                    }
                    else if (parentItem.REC.Action == HQItemLinkAction.Ignore)
                    {
                        //component, UNLK
                        workingObj.REC.SetParam((int)dorHQItemLink.Param.ParentItem);
                        workingObj.REC.Action = HQItemLinkAction.Ignore;
                    }
                }
                // A row whose parent and tag-along item are both unlinked gets both flags, and
                // the row's Reference reads it as a Component.
                if (workingObj.Item.TagAlongItem != 0)
                {
                    // The tag-along item gets the same two checks as the parent, with its own
                    // Param flag.
                    rowsById.TryGetValue(workingObj.Item.TagAlongItem, out parentItem);
                    if (parentItem == null)
                    {
                        // The tag-along item's local base record is read only when it is not on
                        // the worksheet.
                        baseItem = objItem.GetBase(scope1, workingObj.Item.TagAlongItem, ItemUpdateMode);
                        if (baseItem != null && baseItem.HQID == 0)
                        {
                            //tag along, UNLK
                            workingObj.REC.SetParam((int)dorHQItemLink.Param.TagAlongItem);
                            workingObj.REC.Action = HQItemLinkAction.Ignore;
                            workingObj.REC.HQItemLookupCode = string.Empty;
                        }
                    }
                    else if (parentItem.REC.Action == HQItemLinkAction.Ignore)
                    {
                        //tag along, UNLK
                        workingObj.REC.SetParam((int)dorHQItemLink.Param.TagAlongItem);
                        workingObj.REC.Action = HQItemLinkAction.Ignore;
                    }
                }
            }

            // 100 is sent explicitly because an empty item array never enters the loop and reports
            // nothing.
            worker.ReportProgress(100);
            return retValue.ToArray();
        }

        /// <summary>
        /// Builds class worksheet rows with the same first pass as items, using class lookups. It
        /// sets no Rank and has no parent or tag-along pass.
        /// </summary>
        private doaHQItemLink[] ReadWorksheetClasses(rrTableQuery query, SqlDatabaseScope scope1,
            SqlDatabaseScope scope2, IActionWorker worker)
        {
            // SelectClass reads local classes through the default scope; a null result is returned
            // unchanged.
            dorItemHQLink[] items = doHQItemLink.SelectClass(scope1, query);
            if (items == null) { return null; }

            StoreLinkCache linkCache = new StoreLinkCache(scope1, false);
            linkCache.PreloadLinks("Department");
            linkCache.PreloadLinks("Category");
            doHQItemLink objDal = DataAccess<doHQItemLink>();
            List<doaHQItemLink> retValue = new List<doaHQItemLink>();
            doaHQItemLink worksheetObject;
            dorItemHQLink hqRecord;
            dorItemHQLink currentItem;
            //handles case that the same item exists on both worksheet and merchandise table
            //and the duplicate row has unique lookup code in HQ server
            Dictionary<string, int> claimedCodes = new Dictionary<string, int>();

            int progress = 0;
            int percentageDone;
            for (int i = 0; i < items.Length; i++)
            {
                // Cancellation returns null and discards the rows built so far.
                if (worker.CancellationPending) { return null; }
                percentageDone = ((i + 1) * 100 / items.Length);
                if (progress != percentageDone)
                {
                    progress = percentageDone;
                    worker.ReportProgress(progress);
                }

                currentItem = items[i];
                //search if item lookup code exists in current item table
                hqRecord = objDal.GetClass(scope2, currentItem.ItemLookupCode);
                dorHQItemLink hqItem = new dorHQItemLink();
                hqItem.ID = currentItem.ID;
                hqItem.ItemLookupCode = currentItem.ItemLookupCode;
                // The proposed HQ class code starts as the local code, as it does for items.
                hqItem.HQItemLookupCode = currentItem.ItemLookupCode;

                if (hqRecord == null)
                {
                    //if item is not working with same HQ id and unique code
                    if (!claimedCodes.ContainsKey(currentItem.ItemLookupCode) &&
                        objDal.TestUniqueCode(scope2, currentItem.ItemLookupCode))
                    {
                        //add HQ item
                        hqItem.Action = HQItemLinkAction.Add;
                    }
                    else //resolve HQ item link conflict
                    {
                        // The blank code marks the class as a conflict that the save rejects if it
                        // is still set to Add.
                        hqItem.HQItemLookupCode = string.Empty;
                    }
                }
                else
                {
                    // A matched HQ class's department and category are mapped to local IDs for
                    // display.
                    hqRecord.DepartmentID = linkCache.GetLinkedId("Department", hqRecord.DepartmentID);
                    //resolve conflict
                    hqRecord.CategoryID = linkCache.GetLinkedId("Category", hqRecord.CategoryID);
                    //update HQ item
                    hqItem.Action = HQItemLinkAction.Link;
                    // The HQ class ID is carried so the save can link to it.
                    hqItem.HQID = hqRecord.ID;
                }

                worksheetObject = new doaHQItemLink(hqItem);
                worksheetObject.Item = currentItem;
                worksheetObject.ItemHQ = hqRecord;
                retValue.Add(worksheetObject);

                // Codes of Add and Link rows are claimed so later duplicates in this worksheet get
                // a blank code.
                if (!string.IsNullOrEmpty(hqItem.HQItemLookupCode))
                {
                    claimedCodes[hqItem.HQItemLookupCode] = hqItem.ID;
                }
            }

            // The final report of 100 also covers an empty class list.
            worker.ReportProgress(100);
            return retValue.ToArray();
        }

        //import local items in worksheet to HQ server, create worksheet
        private dorHQItemLink[] SaveWorkingItems(dorHQItemLink[] worksheet, SqlDatabaseScope scope1,
            SqlDatabaseScope scope2, IActionWorker worker, int store, int mode)
        {
            // A null worksheet returns null, which the caller treats as success with nothing
            // written.
            if (worksheet == null) { return null; }

            List<dorHQItemLink> errorItems = new List<dorHQItemLink>();
            doHQItemLink objHQ = DataAccess<doHQItemLink>();
            // All rows are validated before anything is written: an Add row with a blank HQ code
            // throws, and one whose code is no longer unique in HQ is collected.
            foreach (dorHQItemLink hqItem in worksheet)
            {
                if (hqItem.Action == HQItemLinkAction.Add)
                {
                    if (string.IsNullOrEmpty(hqItem.HQItemLookupCode))
                    {
                        throw new ValidationException(ResFashionText.Text("ERR_HQLINK_BLANK", hqItem.ItemLookupCode));
                    }
                    else
                    {
                        if (!objHQ.TestUniqueCode(scope2, hqItem.HQItemLookupCode))
                        {
                            errorItems.Add(hqItem);
                        }
                    }
                }
            }
            // Conflicting rows are returned before any write, so the worksheet can be corrected
            // and saved again.
            if (errorItems.Count > 0) { return errorItems.ToArray(); }
            if (worker.CancellationPending) { return null; }
            doItem objItem = DataAccess<doItem>();
            int localId;
            int progress = 0;
            int percentageDone;
            doItemDynamic objDynamicItem = DataAccess<doItemDynamic>();
            doItemClass objClass = DataAccess<doItemClass>();
            doItemClassComponent objClassComponent = DataAccess<doItemClassComponent>();
            doSupplier objSupplier = DataAccess<doSupplier>();
            doSupplierList objSupplierList = DataAccess<doSupplierList>();

            doWorksheet objWorksheet = DataAccess<doWorksheet>();
            // Four lookup tables are preloaded. Supplier, ItemMessage, Item and QuantityDiscount
            // are also mapped below, though not preloaded here.
            StoreLinkCache linkCache = new StoreLinkCache(scope1, true);
            linkCache.PreloadLinks("Department");
            linkCache.PreloadLinks("Category");
            linkCache.PreloadLinks("ItemTax");
            linkCache.PreloadLinks("Schedule");
            // HQ IDs of items inserted in this run, used afterwards to fill the HQ worksheet.
            List<int> addedItemIds = new List<int>();

            // A single timestamp is shared by every insert, update and worksheet row of this save.
            DateTime now = DateTime.Now;
            dorItemClass createClass;
            dorItemClassComponentHQ[] components;
            dorItem createItem;
            dorItem currentItem;
            dorItemClassComponentHQ compHQ;
            dorSupplier supplierHQ;
            dorSupplierListHQ[] supplierListHQ;
            dorSupplierListHQ supHQ;
            dorHQItemLink item;
            dorWorksheet wksh;

            for (int j = 0; j < worksheet.Length; j++)
            {
                if (worker.CancellationPending) { return null; }
                percentageDone = ((j + 1) * 100 / worksheet.Length);
                if (progress != percentageDone)
                {
                    progress = percentageDone;
                    worker.ReportProgress(progress);
                }

                item = worksheet[j];
                localId = item.ID;
                int hqId = 0;

                //new item
                if (item.Action == HQItemLinkAction.Add)
                {
                    // ItemUpdateMode makes the local read match the Update and Insert calls below.
                    currentItem = objItem.Get(scope1, localId, ItemUpdateMode);

                    // For a row marked LinkBroken, the worksheet's local lookup code is saved to
                    // the local item before it is copied to HQ.
                    if (item.LinkBroken)
                    {
                        currentItem.ItemLookupCode = item.ItemLookupCode;
                        currentItem.RecState = DataRecState.Modified;
                        objItem.Update(scope1, currentItem, now, false, false, ItemUpdateMode);
                    }

                    // The HQ item is built from a clone of the local item. ID and HQID are zeroed
                    // so Insert creates a new HQ row, and its lookup code becomes the worksheet's
                    // HQ code.
                    createItem = (dorItem)ObjectEncoder.Clone(currentItem);
                    createItem.ID = 0;
                    createItem.HQID = 0;
                    createItem.DateCreated = now;
                    createItem.ItemLookupCode = item.HQItemLookupCode;
                    // Each local foreign key is replaced by the linked HQ ID so the new row refers
                    // to HQ records.
                    createItem.DepartmentID = linkCache.GetLinkedId("Department", createItem.DepartmentID);
                    createItem.CategoryID = linkCache.GetLinkedId("Category", createItem.CategoryID);
                    createItem.TaxID = linkCache.GetLinkedId("ItemTax", createItem.TaxID);
                    createItem.SupplierID = linkCache.GetLinkedId("Supplier", createItem.SupplierID);
                    createItem.MessageID = linkCache.GetLinkedId("ItemMessage", createItem.MessageID);
                    createItem.TagAlongItem = linkCache.GetLinkedId("Item", createItem.TagAlongItem);
                    // If the tag-along item maps to 0, its quantity is cleared so no quantity is
                    // left without an item; the parent gets the same treatment below.
                    if (createItem.TagAlongItem == 0)
                    {
                        createItem.TagAlongQuantity = 0;
                    }
                    createItem.ParentItem = linkCache.GetLinkedId("Item", createItem.ParentItem);
                    if (createItem.ParentItem == 0) { createItem.ParentQuantity = 0; }
                    createItem.SaleScheduleID = linkCache.GetLinkedId("Schedule", createItem.SaleScheduleID);
                    createItem.BlockSalesScheduleID = linkCache.GetLinkedId("Schedule", createItem.BlockSalesScheduleID);
                    //set qty disc FK in dorItem to 0
                    if (createItem.QuantityDiscountID < 0)
                    {
                        createItem.QuantityDiscountID = 0;
                    }
                    else
                    {
                        createItem.QuantityDiscountID = linkCache.GetLinkedId("QuantityDiscount", createItem.QuantityDiscountID);
                    }
                    objItem.Insert(scope2, createItem, now, ItemUpdateMode);
                    // The new HQ ID is read from createItem after Insert and used for the dynamic
                    // record, the components, the suppliers, the link and the worksheet.
                    hqId = createItem.ID;
                    addedItemIds.Add(hqId);
                    objDynamicItem.Create(scope2, createItem);

                    //import parent-child item link
                    components = objHQ.SelectComponents(scope1, localId);

                    // Each local component's HQID is used to find the HQ class; a component whose
                    // class is not found there is skipped.
                    if (components != null)
                    {
                        foreach (dorItemClassComponentHQ comp in components)
                        {
                            // objClass reads the class by its HQ ID through the HQ scope.
                            createClass = objClass.Get(scope2, comp.HQID);
                            if (createClass == null) { continue; }
                            compHQ = (dorItemClassComponentHQ)ObjectEncoder.Clone(comp);
                            compHQ.ID = 0;
                            // The copied component is re-pointed at the new HQ item and the HQ
                            // class.
                            compHQ.ItemID = hqId;
                            compHQ.ItemClassID = createClass.ID;
                            objClassComponent.Insert(scope2, compHQ, now);
                        }
                    }

                    //import supplier list
                    supplierListHQ = objHQ.SelectSuppliers(scope1, localId);

                    // Supplier list rows are copied the same way: each one's HQID must find an HQ
                    // supplier, or the row is skipped.
                    if (supplierListHQ != null)
                    {
                        foreach (dorSupplierListHQ sup in supplierListHQ)
                        {
                            supplierHQ = objSupplier.Get(scope2, sup.HQID);
                            if (supplierHQ == null) { continue; }
                            supHQ = (dorSupplierListHQ)ObjectEncoder.Clone(sup);
                            supHQ.ID = 0;
                            supHQ.ItemID = hqId;
                            // The copy refers to the new HQ item and the HQ supplier's ID.
                            supHQ.SupplierID = supplierHQ.ID;
                            objSupplierList.Insert(scope2, supHQ);
                        }
                    }
                }
                else if (item.Action == HQItemLinkAction.Link)
                {
                    // Link rows insert nothing and only take the HQ ID found when the worksheet
                    // was read.
                    hqId = item.HQID;
                }

                // Both Add and Link rows record the local-to-HQ link in the local database. Ignore
                // rows leave hqId at 0 and get no link.
                if (hqId != 0)
                {
                    doHQItemLink.LinkToHQ(scope1, "Item", localId, hqId);
                }
            }
            // An HQ worksheet is created only when this run added at least one item and mode is
            // not 2. Mode 0 gives Status 2; any other mode gives 1.
            if (addedItemIds.Count > 0 && mode != 2)
            {
                //create worksheet stuff
                wksh = new dorWorksheet();
                wksh.Style = 250;
                wksh.Status = mode == 0 ? 2 : 1;
                wksh.EffectiveDate = now;
                wksh.Title = ResFashionText.Text("TXT_WORKSHEET");
                wksh.FromDate = DateTime.Today;
                objWorksheet.Insert(scope2, wksh);

                // The worksheet is tied to the store ID passed in from the record.
                objWorksheet.CreateStore(scope2, wksh.ID, store);

                //create worksheet entries for items
                foreach (int itemId in addedItemIds)
                {
                    // Only items inserted in this run get entries; linked items do not.
                    objWorksheet.CreateEntry250(scope2, wksh.ID, itemId);
                }
            }

            worker.ReportProgress(100);
            // Null signals success to PostAsync.
            return null;
        }

        //import local classes in worksheet to HQ server
        private dorHQItemLink[] SaveWorkingClasses(dorHQItemLink[] worksheet, SqlDatabaseScope scope1,
            SqlDatabaseScope scope2, IActionWorker worker)
        {
            // A null worksheet returns null, which counts as success with nothing written.
            if (worksheet == null) { return null; }

            List<dorHQItemLink> errorItems = new List<dorHQItemLink>();
            doHQItemLink objHQ = DataAccess<doHQItemLink>();
            // Validation matches the item save: a blank code on an Add row throws, and taken codes
            // are collected and returned before any write.
            foreach (dorHQItemLink hqItem in worksheet)
            {
                if (hqItem.Action == HQItemLinkAction.Add)
                {
                    if (string.IsNullOrEmpty(hqItem.HQItemLookupCode))
                    {
                        throw new ValidationException(ResFashionText.Text("ERR_HQLINK_BLANK", hqItem.ItemLookupCode));
                    }
                    else
                    {
                        if (!objHQ.TestUniqueCode(scope2, hqItem.HQItemLookupCode))
                        {
                            errorItems.Add(hqItem);
                        }
                    }
                }
            }
            if (errorItems.Count > 0) { return errorItems.ToArray(); }
            // A cancellation at this point returns null before any class is written.
            if (worker.CancellationPending) { return null; }

            doItemClass objClass = DataAccess<doItemClass>();
            doMatrixAttributeDisplayOrder objDisplayOrder = DataAccess<doMatrixAttributeDisplayOrder>();

            int localId;
            int progress = 0;
            int percentageDone;
            // The display order table is checked for in the local database only. The result sets
            // the Insert flag and decides whether matrix display orders are copied.
            bool classLink = MELDADEX.APP.DB.Helper.TableExists(scope1, "MatrixAttributeDisplayOrder");
            StoreLinkCache linkCache = new StoreLinkCache(scope1, true);
            linkCache.PreloadLinks("Department");
            linkCache.PreloadLinks("Category");
            linkCache.PreloadLinks("ItemTax");
            dorItemClass createClass;
            dorMatrixAttributeDisplayOrder[] displayOrders;
            dorMatrixAttributeDisplayOrder displayOrder;
            dorHQItemLink item;

            for (int j = 0; j < worksheet.Length; j++)
            {
                if (worker.CancellationPending) { return null; }
                percentageDone = ((j + 1) * 100 / worksheet.Length);
                if (progress != percentageDone)
                {
                    progress = percentageDone;
                    worker.ReportProgress(progress);
                }

                item = worksheet[j];
                localId = item.ID;
                int hqId = 0;
                if (item.Action == HQItemLinkAction.Add)
                {
                    // The local class is cloned and given ID 0, HQID 0 and the worksheet's HQ
                    // code, so Insert adds a new HQ class.
                    createClass = (dorItemClass)ObjectEncoder.Clone(objClass.Get(scope1, localId));
                    createClass.ID = 0;
                    createClass.HQID = 0;
                    createClass.ItemLookupCode = item.HQItemLookupCode;
                    // Class foreign keys are mapped to HQ IDs, like those of items.
                    createClass.DepartmentID = linkCache.GetLinkedId("Department", createClass.DepartmentID);
                    createClass.CategoryID = linkCache.GetLinkedId("Category", createClass.CategoryID);
                    createClass.TaxID = linkCache.GetLinkedId("ItemTax", createClass.TaxID);
                    createClass.SupplierID = linkCache.GetLinkedId("Supplier", createClass.SupplierID);
                    objClass.Insert(scope2, createClass, classLink ? 1 : 0);
                    // Insert supplies the new HQ class ID, which the display orders and the link
                    // below depend on.
                    hqId = createClass.ID;
                    if (classLink)
                    {
                        //import matrix class link
                        displayOrders = objDisplayOrder.Select(scope1, localId);
                        // Each local display order row is copied to HQ under the new class.
                        if (displayOrders != null)
                        {
                            foreach (dorMatrixAttributeDisplayOrder od in displayOrders)
                            {
                                displayOrder = (dorMatrixAttributeDisplayOrder)ObjectEncoder.Clone(od);
                                displayOrder.ID = 0;
                                displayOrder.HQID = 0;
                                displayOrder.ItemClassID = hqId;
                                objDisplayOrder.Insert(scope2, displayOrder);
                                // Each copied display order is linked locally to its HQ copy,
                                // using the ID that Insert set on the copy.
                                doHQItemLink.LinkToHQ(scope1, "MatrixAttributeDisplayOrder",
                                    od.ID, displayOrder.ID);
                            }
                        }
                    }
                }
                else if (item.Action == HQItemLinkAction.Link)
                {
                    // Link rows only record the existing HQ class.
                    hqId = item.HQID;
                }

                // Ignore rows and conflict rows leave hqId at 0, so they get no class link.
                if (hqId != 0)
                {
                    doHQItemLink.LinkToHQ(scope1, "ItemClass", localId, hqId);
                }
            }

            worker.ReportProgress(100);
            // Null signals success to PostAsync.
            return null;
        }

        /// <summary>
        /// The mode passed to every doItem call is derived from the DescriptorRms number in the
        /// business context's storage: a number of 2 gives 0, while 3 or more gives 1. The cast
        /// throws if the context is not a BusinessContext.
        /// </summary>
        private int ItemUpdateMode
        {
            get
            {
                if (((BusinessContext)Context).Storage.Read<DescriptorRms>().Number < 3) { return 0; }
                return 1;
            }
        }
    }
}
