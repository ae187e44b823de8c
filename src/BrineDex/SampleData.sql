INSERT INTO SocietyProfile VALUES (1, 1), (3, 2);
INSERT INTO Block VALUES (1, 'A', 1), (2, 'B', 1), (3, 'Z', 2), (4, 'S', 3);
INSERT INTO Unit VALUES
(1, 1, 'A-01-01', '1', '01', 'Occupied', 'C001', 'Pending', NULL),
(2, 1, 'A-02-01', '2', '01', 'Occupied', 'C002', 'Pending', NULL),
(3, 2, 'B-G-01', 'G', '01', 'Vacant', 'C003', 'Pending', NULL),
(4, 1, 'A-10-01', '10', '01', 'Occupied', 'C004', 'Pending', NULL),
(5, 1, 'A-03-01', '3', '01', 'Occupied', NULL, 'Pending', NULL),
(6, 1, 'A-04-01', '4', '01', 'Occupied', 'C006', 'Successful', NULL),
(7, 3, 'Z-01-01', '1', '01', 'Occupied', 'Z001', 'Pending', NULL),
(31, 4, 'S-01-01', '1', '01', 'Occupied', 'S031', 'Pending', NULL),
(32, 4, 'S-01-02', '1', '02', 'Occupied', 'S032', 'Pending', NULL);
INSERT INTO Residents VALUES
(1, 'Alice Tan', '0121111111', 'alice@example.com', 'Owner', 'Active'),
(2, 'Bob Lim', '0122222222', 'bob@example.com', 'Owner', 'Active'),
(2, 'Carol Lee', '0123333333', 'carol@example.com', 'Tenant', 'Active'),
(4, 'Dan Ong', '0124444444', 'dan@example.com', 'Owner', 'Inactive');
INSERT INTO TaxItem VALUES (1, 1, 'SST6', 'Service Tax 6%', 6, 1), (2, 1, 'ZR', 'Zero Rated', 0, 1), (3, 1, 'OLD', 'Old GST', 6, 0), (4, 2, 'SST8', 'Service Tax 8%', 8, 1);
INSERT INTO Invoice_ItemList VALUES
(1, 1, 'MF', 'Maintenance Fee', '1', 'Pending', NULL),
(2, 1, 'BK', 'Facility Booking', '0', 'Pending', NULL),
(3, 1, NULL, 'No Code', '1', 'Pending', NULL),
(4, 1, 'SF', 'Sinking Fund', '1', 'Successful', NULL),
(31, 3, 'S1', 'Sync Item', '1', 'Pending', NULL),
(32, 3, 'S2', 'Sync Item 2', '1', 'Pending', NULL);
INSERT INTO Invoice_Unit VALUES
(1, 1, 1, 'INV-0001', 'January charges', '2026-01-05', '2026-02-04', 0, 'Unpaid', 1, 'Invoice', 'Pending', NULL),
(2, 1, 2, 'INV-0002', 'Draft', '2026-01-06', '2026-02-05', 0, 'Unpaid', 0, 'Invoice', 'Pending', NULL),
(3, 1, 2, 'DN-0001', 'Late charge', '2026-01-08', '2026-02-07', 0, 'Unpaid', 1, 'DebitNote', 'Pending', NULL),
(4, 1, 1, 'INV-0000', 'Posted', '2025-12-05', '2026-01-04', 0, 'Paid', 1, 'Invoice', 'Successful', NULL),
(31, 3, 31, 'INV-3001', 'Sync invoice', '2026-01-05', '2026-02-04', 0, 'Unpaid', 1, 'Invoice', 'Pending', NULL),
(32, 3, 31, 'DN-3001', 'Sync debit note', '2026-01-05', '2026-02-04', 0, 'Unpaid', 1, 'DebitNote', 'Pending', NULL);
INSERT INTO Invoice_UnitItem VALUES
(1, 1, 1, 'Maintenance Fee', 100, 1, 6, 0, 6, 106, NULL, NULL),
(2, 1, 2, 'Facility Booking', 50, 2, 0, 0, 0, 50, 'Booking', 1),
(3, 1, 2, 'Deposit Forfeited', 200, 2, 0, 0, 0, 200, 'Deposit', 4),
(4, 1, NULL, 'Parking', 80, 2, 0, 0, 0, 80, 'ParkingLotRental', 1),
(5, 3, 1, 'Late Payment Charge', 10, 2, 0, 0, 0, 10, NULL, NULL),
(6, 1, 2, 'Key Card', 20, 2, 0, 0, 0, 20, 'Misc', 1),
(7, 1, 2, 'Cancelled Booking', 30, 2, 0, 0, 0, 30, 'Booking', 9),
(8, 3, 1, 'Admin Fee', 5, 2, 0, 0, 0, 5, 'Misc', 1),
(9, 3, 2, 'Removed Deposit', 40, 2, 0, 0, 0, 40, 'Deposit', 9);
INSERT INTO MaintenancePayment VALUES
(1, 1, 'Payment', 'OR-0001', '2026-01-10', 106, 1, 'offline', 'bank', 'IBG', 'Public Bank', 'TRX-1', NULL, NULL, NULL, NULL, NULL, 'Pending', NULL),
(2, 1, 'Payment', 'OR-0002', '2026-01-11', 50, 1, 'offline', 'cash', NULL, NULL, 'CASH-2', NULL, NULL, NULL, NULL, NULL, 'Pending', NULL),
(3, 2, 'Payment', 'OR-0003', '2026-01-12', 60, 0, 'offline', 'card', NULL, NULL, 'CARD-3', NULL, NULL, NULL, NULL, NULL, 'Pending', NULL),
(4, 2, 'Payment', 'OR-0004', '2026-01-13', 70, 1, 'offline', 'ewallet', NULL, NULL, 'EW-4', NULL, NULL, NULL, NULL, NULL, 'Pending', NULL),
(5, 2, 'Payment', 'OR-0005', '2026-01-14', 80, 1, 'offline', 'cheque', NULL, NULL, NULL, 'CHQ-5', '2026-01-20', NULL, NULL, NULL, 'Pending', NULL),
(6, 4, 'Payment', 'OR-0006', '2026-01-15', 90, 1, 'online', NULL, NULL, NULL, NULL, NULL, NULL, 'iPay88', 'Maybank', NULL, 'Pending', NULL),
(7, 1, 'Payment', 'OR-0007', '2026-01-16', 20, 2, 'offline', 'cash', NULL, NULL, 'CASH-7', NULL, NULL, NULL, NULL, NULL, 'Pending', NULL),
(8, 1, 'CreditNote', 'CN-0001', '2026-01-17', 15, 1, 'offline', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'Overcharge refund', 'Pending', NULL),
(9, 4, 'Payment', 'OR-0009', '2026-01-18', 40, 1, 'offline', 'fpx', NULL, NULL, 'FPX-9', NULL, NULL, NULL, NULL, NULL, 'Pending', NULL),
(31, 31, 'Payment', 'OR-3001', '2026-01-10', 10, 1, 'offline', 'cash', NULL, NULL, 'CASH-31', NULL, NULL, NULL, NULL, NULL, 'Pending', NULL),
(32, 31, 'CreditNote', 'CN-3001', '2026-01-10', 5, 1, 'offline', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'Sync credit note', 'Pending', NULL);
INSERT INTO MaintenancePaymentDetails VALUES (1, 1, 1, 'Invoice_Unit', 106, '2026-01-10'), (2, 1, 99, 'Invoice_Unit', 5, '2026-01-10');
INSERT INTO tbLinkSQLAccGLCode VALUES
(1, 'PaymentMethod', 'bank', '310-100'), (1, 'PaymentMethod', 'cash', '310-200'), (1, 'PaymentMethod', 'card', '310-300'),
(1, 'PaymentMethod', 'ewallet', '310-400'), (1, 'PaymentMethod', 'cheque', '310-500'), (1, 'PaymentMethod', 'PaymentGateway', '310-600'),
(1, 'CN', 'CNItemCode', '500-100'), (1, 'Deposit', 'deposit', '240-100');
INSERT INTO Facility VALUES (1, 'BBQ Pit'), (2, 'Function Hall');
INSERT INTO Booking VALUES (1, 1, 1), (2, 2, 2), (31, 31, 1);
INSERT INTO Deposit VALUES
(1, 1, 'DP-0001', 100, 0, 0, 0, NULL, '2026-01-02', NULL, NULL, 'Pending', NULL, NULL),
(2, 1, 'DP-0002', 100, 1, 0, 1, '2026-01-03', '2026-01-03', 'Guard', NULL, 'Pending', NULL, NULL),
(3, 2, 'DP-0003', 300, 1, 1, 1, '2026-01-04', '2026-01-04', 'Office', NULL, 'Pending', NULL, NULL),
(4, 2, 'DP-0004', 200, 1, -1, 1, '2026-01-05', '2026-01-05', 'Office', 'Damage', 'Pending', NULL, NULL),
(5, 1, 'DP-0005', 100, 1, 0, 1, '2026-01-06', '2026-01-06', 'Guard', NULL, 'Successful', NULL, NULL),
(6, 2, 'DP-0006', 100, 0, 1, 0, NULL, '2026-01-07', NULL, NULL, 'Pending', NULL, NULL),
(31, 31, 'DP-3001', 100, 1, 0, 1, '2026-01-03', '2026-01-03', 'Guard', NULL, 'Pending', NULL, NULL),
(32, 31, 'DP-3002', 100, 1, 0, 1, '2026-01-03', '2026-01-03', 'Guard', NULL, 'Pending', NULL, NULL);
INSERT INTO ParkingLotType VALUES (1, 'Covered');
INSERT INTO ParkingLot VALUES (1, 1, 'P12');
INSERT INTO ParkingLotRental VALUES (1, 1);
