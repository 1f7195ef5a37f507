-- Stand-in for the retail databases' schema (store and HQ): only the tables and columns that the module
-- reads or writes. Every table has ID and HQID (in a store database, the ID of the linked HQ row).
CREATE TABLE Configuration (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, StoreID int NOT NULL DEFAULT 0,
    PriceDecimals smallint NOT NULL DEFAULT 2, CostDecimals smallint NOT NULL DEFAULT 4);
INSERT INTO Configuration (StoreID) VALUES (1);
CREATE TABLE Store (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE Department (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE Category (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE ItemTax (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE Supplier (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE ItemMessage (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE Schedule (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE QuantityDiscount (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0);
CREATE TABLE Item (
    ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0,
    ItemLookupCode varchar(25) NOT NULL DEFAULT '', Description varchar(30) NOT NULL DEFAULT '',
    SubDescription1 varchar(30) NOT NULL DEFAULT '', SubDescription2 varchar(30) NOT NULL DEFAULT '',
    SubDescription3 varchar(30) NOT NULL DEFAULT '', ExtendedDescription text NOT NULL DEFAULT '',
    BinLocation varchar(20) NOT NULL DEFAULT '', ItemType int NOT NULL DEFAULT 0, Inactive boolean NOT NULL DEFAULT false,
    DepartmentID int NOT NULL DEFAULT 0, CategoryID int NOT NULL DEFAULT 0, TaxID int NOT NULL DEFAULT 0,
    SupplierID int NOT NULL DEFAULT 0, MessageID int NOT NULL DEFAULT 0,
    TagAlongItem int NOT NULL DEFAULT 0, TagAlongQuantity float8 NOT NULL DEFAULT 0,
    ParentItem int NOT NULL DEFAULT 0, ParentQuantity float8 NOT NULL DEFAULT 0,
    SaleScheduleID int NOT NULL DEFAULT 0, BlockSalesScheduleID int NOT NULL DEFAULT 0,
    QuantityDiscountID int NOT NULL DEFAULT 0,
    DateCreated timestamp NOT NULL DEFAULT now(), LastUpdated timestamp NOT NULL DEFAULT now(),
    Price numeric(19,4) NOT NULL DEFAULT 0, PriceA numeric(19,4) NOT NULL DEFAULT 0,
    PriceB numeric(19,4) NOT NULL DEFAULT 0, PriceC numeric(19,4) NOT NULL DEFAULT 0,
    Cost numeric(19,4) NOT NULL DEFAULT 0, ReplacementCost numeric(19,4) NOT NULL DEFAULT 0,
    PriceLowerBound numeric(19,4) NOT NULL DEFAULT 0, PriceUpperBound numeric(19,4) NOT NULL DEFAULT 0,
    SalePrice numeric(19,4) NOT NULL DEFAULT 0, SaleStartDate timestamp NULL, SaleEndDate timestamp NULL,
    ReorderPoint float8 NOT NULL DEFAULT 0, RestockLevel float8 NOT NULL DEFAULT 0, Weight float8 NOT NULL DEFAULT 0);
CREATE TABLE ItemDynamic (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, ItemID int NOT NULL, StoreID int NOT NULL);
CREATE TABLE ItemClass (
    ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0,
    ItemLookupCode varchar(25) NOT NULL DEFAULT '', Description varchar(30) NOT NULL DEFAULT '',
    ClassType int NOT NULL DEFAULT 0, Dimensions smallint NOT NULL DEFAULT 0,
    Title1 varchar(20) NOT NULL DEFAULT '', Title2 varchar(20) NOT NULL DEFAULT '', Title3 varchar(20) NOT NULL DEFAULT '',
    DepartmentID int NOT NULL DEFAULT 0, CategoryID int NOT NULL DEFAULT 0, TaxID int NOT NULL DEFAULT 0,
    SupplierID int NOT NULL DEFAULT 0);
CREATE TABLE ItemClassComponent (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, ItemClassID int NOT NULL,
    ItemID int NOT NULL, Detail1 varchar(20) NOT NULL DEFAULT '', Detail2 varchar(20) NOT NULL DEFAULT '',
    Detail3 varchar(20) NOT NULL DEFAULT '');
CREATE TABLE SupplierList (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, ItemID int NOT NULL,
    SupplierID int NOT NULL, ReorderNumber varchar(25) NOT NULL DEFAULT '', Cost numeric(19,4) NOT NULL DEFAULT 0);
CREATE TABLE MatrixAttributeDisplayOrder (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, ItemClassID int NOT NULL,
    Dimension int NOT NULL DEFAULT 0, Attribute varchar(20) NOT NULL DEFAULT '', DisplayOrder int NOT NULL DEFAULT 0);
CREATE TABLE Worksheet (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, Style int NOT NULL, Status int NOT NULL,
    EffectiveDate timestamp NOT NULL, Title varchar(50) NOT NULL DEFAULT '', FromDate timestamp NOT NULL);
CREATE TABLE Worksheet_Store (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, WorksheetID int NOT NULL, StoreID int NOT NULL);
CREATE TABLE WorksheetEntry (ID serial PRIMARY KEY, HQID int NOT NULL DEFAULT 0, WorksheetID int NOT NULL, ItemID int NOT NULL,
    Cost numeric(19,4), Price numeric(19,4), PriceA numeric(19,4), PriceB numeric(19,4), PriceC numeric(19,4),
    PriceLowerBound numeric(19,4), PriceUpperBound numeric(19,4), SalePrice numeric(19,4),
    SaleStartDate timestamp, SaleEndDate timestamp, ReorderPoint float8, RestockLevel float8, TaxID int);
