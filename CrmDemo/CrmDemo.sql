-- The demo's database: run by MainForm on a database that has no Orders table yet. Dates are
-- written as the provider binds them (YYYY-MM-DD HH:MM:SS.SSS), so that updates find their rows.
CREATE TABLE Company (CompanyID INTEGER PRIMARY KEY, CompanyName TEXT NOT NULL);
CREATE TABLE PersonContact (ContactID INTEGER PRIMARY KEY, CompanyID INTEGER, FirstName TEXT NOT NULL, LastName TEXT);
CREATE TABLE Products (ProductID INTEGER PRIMARY KEY, ProductName TEXT NOT NULL, Price REAL);
CREATE TABLE Orders (OrderID INTEGER PRIMARY KEY, CompanyID INTEGER, ContactID INTEGER, OrderDate DATETIME,
  Freight REAL, ShipDate DATETIME, ShipCompanyID INTEGER, Discount REAL);
CREATE TABLE OrderDetails (OrderID INTEGER NOT NULL, ProductID INTEGER NOT NULL, Price REAL, Quantity INTEGER,
  PRIMARY KEY (OrderID, ProductID));

INSERT INTO Company VALUES (1, 'Northwind Traders');
INSERT INTO Company VALUES (2, 'Blue Sky Freight');
INSERT INTO Company VALUES (3, 'Green Valley Foods');
INSERT INTO PersonContact VALUES (1, 1, 'Anna', 'Berg');
INSERT INTO PersonContact VALUES (2, 3, 'Carl', 'Dahl');
INSERT INTO PersonContact VALUES (3, 3, 'Eva', 'Frost');
INSERT INTO Products VALUES (1, 'Coffee', 12.5);
INSERT INTO Products VALUES (2, 'Tea', 8);
INSERT INTO Products VALUES (3, 'Sugar', 3.25);
INSERT INTO Orders VALUES (1, 1, 1, '2024-03-01 00:00:00.000', 10, '2024-03-04 00:00:00.000', 2, 0);
INSERT INTO Orders VALUES (2, 3, 2, '2024-03-02 00:00:00.000', 7.5, '2024-03-06 00:00:00.000', 2, 0.05);
INSERT INTO OrderDetails VALUES (1, 1, 12.5, 4);
INSERT INTO OrderDetails VALUES (1, 3, 3.25, 10);
INSERT INTO OrderDetails VALUES (2, 2, 8, 6);
