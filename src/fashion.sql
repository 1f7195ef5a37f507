-- Schema objects of the RMS Fashion module, in the store database.
CREATE VIEW ICW_Item AS
SELECT i.ID, i.ItemLookupCode, i.Description, i.SubDescription1, i.SubDescription2, i.SubDescription3,
       i.BinLocation, i.ItemType, i.Inactive, i.ExtendedDescription, i.DepartmentID, i.CategoryID,
       i.Price, i.PriceA, i.PriceB, i.PriceC, i.Cost, i.ReplacementCost, i.ReorderPoint, i.RestockLevel, i.Weight,
       COALESCE(c.ItemClassID, 0) AS ItemClassID, COALESCE(ic.ItemLookupCode, '') AS ItemClassCode,
       COALESCE(c.Detail1, '') AS ItemClassDetail1, COALESCE(c.Detail2, '') AS ItemClassDetail2,
       COALESCE(c.Detail3, '') AS ItemClassDetail3
FROM Item i
LEFT JOIN ItemClassComponent c ON c.ItemID = i.ID
LEFT JOIN ItemClass ic ON ic.ID = c.ItemClassID;
