-- Test data: shops 1 to 12 each have an approved receipt and sale in January 2026; shop 2 also a pending receipt,
-- shop 12 an approved count of January that was not carried forward.
-- Coffee: 3 boxes of 12 in, 6 bags out = 30 bags = 2.50 boxes. Milk: 2 packs of 6 in, 3 cartons out = 9 = 1.50 packs.
INSERT INTO Staffs VALUES (1, 'S01', 'Somchai', 'Jaidee'), (2, 'S02', 'Anna', 'Smith');
INSERT INTO UnitLarge VALUES (1, 'Box', 12), (2, 'Pack', 6);
INSERT INTO Materials VALUES (1, 'M001', 'Coffee', 11, 1), (2, 'M002', 'Milk', 12, 2);

INSERT INTO Document (ShopID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentDate, DocumentStatus)
SELECT s.ShopID, t.TypeID, 2026, 1, t.Day, 2
FROM (SELECT seq ShopID FROM seq_1_to_12) s,
     (SELECT 2 TypeID, '2026-01-05' Day UNION SELECT 20, '2026-01-20') t;
INSERT INTO Document (ShopID, DocumentTypeID, DocumentYear, DocumentMonth, DocumentDate, DocumentStatus)
VALUES (2, 2, 2026, 1, '2026-01-25', 1), (12, 7, 2026, 1, '2026-01-31', 2);

INSERT INTO DocDetail (DocumentID, ShopID, ProductID, ProductAmount, UnitID, UnitSmallAmount)
SELECT a.DocumentID, a.ShopID, l.ProductID, l.Amount, l.UnitID, l.Size
FROM Document a
JOIN (SELECT 2 TypeID, 1 ProductID, 3 Amount, 1 UnitID, 12 Size UNION ALL SELECT 2, 2, 2, 2, 6
      UNION ALL SELECT 20, 1, 6, 11, 1 UNION ALL SELECT 20, 2, 3, 12, 1) l ON a.DocumentTypeID=l.TypeID;
