-- Schema of the shop inventory's database (MariaDB, utf8mb4). Safe to load again: keeps existing data.

CREATE TABLE IF NOT EXISTS Language (
    LangID INT PRIMARY KEY,
    CultureString VARCHAR(20) NOT NULL,
    FullDateFormat VARCHAR(30) NOT NULL,
    FullDateTimeFormat VARCHAR(30) NOT NULL,
    MaterialQtyFormat VARCHAR(30) NOT NULL
);

CREATE TABLE IF NOT EXISTS Staffs (
    StaffID INT PRIMARY KEY,
    StaffCode VARCHAR(20) NOT NULL,
    StaffFirstName VARCHAR(100) NOT NULL,
    StaffLastName VARCHAR(100) NOT NULL
);

-- The large unit is the stock count unit; UnitSmallAmount is the number of small units in one.
CREATE TABLE IF NOT EXISTS UnitLarge (
    UnitLargeID INT PRIMARY KEY,
    UnitLargeName VARCHAR(50) NOT NULL,
    UnitSmallAmount DECIMAL(18,4) NOT NULL
);

CREATE TABLE IF NOT EXISTS Materials (
    MaterialID INT PRIMARY KEY,
    MaterialCode VARCHAR(30) NOT NULL,
    MaterialName VARCHAR(200) NOT NULL,
    UnitSmallID INT NOT NULL,
    UnitLargeID INT NOT NULL
);

-- MovementInStock: +1 in, -1 out, 0 none.
CREATE TABLE IF NOT EXISTS DocumentType (
    DocumentTypeID INT NOT NULL,
    LangID INT NOT NULL,
    DocumentTypeName VARCHAR(100) NOT NULL,
    MovementInStock INT NOT NULL,
    PRIMARY KEY (DocumentTypeID, LangID)
);

-- DocumentStatus: 1 pending, 2 approved, 99 no longer in force.
CREATE TABLE IF NOT EXISTS Document (
    DocumentID INT AUTO_INCREMENT PRIMARY KEY,
    ShopID INT NOT NULL,
    DocumentTypeID INT NOT NULL,
    DocumentYear INT NOT NULL,
    DocumentMonth INT NOT NULL,
    DocumentDate DATE NOT NULL,
    DocumentStatus INT NOT NULL,
    DocumentIDRef INT NOT NULL DEFAULT 0,
    DocIDRefShopID INT NOT NULL DEFAULT 0,
    InputBy INT NOT NULL DEFAULT 0,
    UpdateBy INT NOT NULL DEFAULT 0,
    ApproveBy INT NOT NULL DEFAULT 0,
    InsertDate DATETIME NULL,
    UpdateDate DATETIME NULL,
    ApproveDate DATETIME NULL,
    Remark VARCHAR(500) NULL
);

-- A line's amount in small units is ProductAmount x UnitSmallAmount.
CREATE TABLE IF NOT EXISTS DocDetail (
    DocDetailID INT AUTO_INCREMENT PRIMARY KEY,
    DocumentID INT NOT NULL,
    ShopID INT NOT NULL,
    ProductID INT NOT NULL,
    ProductAmount DECIMAL(18,4) NOT NULL,
    ProductDiscount DECIMAL(18,4) NOT NULL DEFAULT 0,
    UnitID INT NOT NULL,
    UnitSmallAmount DECIMAL(18,4) NOT NULL,
    KEY (DocumentID, ShopID)
);

INSERT IGNORE INTO Language VALUES
    (1, 'th-TH', 'dd/MM/yyyy', 'dd/MM/yyyy HH:mm', '#,##0.00'),
    (2, 'en-US', 'dd/MM/yyyy', 'dd/MM/yyyy HH:mm', '#,##0.00');

INSERT IGNORE INTO DocumentType VALUES
    (2, 1, 'รับสินค้า', 1), (2, 2, 'Receipt', 1),
    (7, 1, 'นับสต๊อกรายเดือน', 0), (7, 2, 'Monthly stock count', 0),
    (10, 1, 'ยกยอดสต๊อก', 1), (10, 2, 'Stock carried forward', 1),
    (20, 1, 'ขาย', -1), (20, 2, 'Sale', -1);
