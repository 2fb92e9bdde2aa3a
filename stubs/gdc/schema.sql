-- Stand-in for the point-of-sale's own (GDC) database: the plainest schema the program uses.
-- An invoice, its items and the payments taken for it at the till.

CREATE TABLE IF NOT EXISTS invoice (
    RID INT AUTO_INCREMENT PRIMARY KEY,
    invno BIGINT NOT NULL UNIQUE,
    invDate DATE NOT NULL,
    invTime TIME NOT NULL,
    TypeName0 VARCHAR(50) NOT NULL DEFAULT '',
    InvTotal DECIMAL(12,2) NOT NULL DEFAULT 0,
    -- 9 = void
    Void INT NOT NULL DEFAULT 0
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS invoice_item (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    invno BIGINT NOT NULL,
    OrderSeq INT NOT NULL,
    Name0 VARCHAR(200) NOT NULL DEFAULT '',
    Name1 VARCHAR(200) NOT NULL DEFAULT '',
    Qty INT NOT NULL DEFAULT 1,
    Amount DECIMAL(12,2) NOT NULL DEFAULT 0,
    KEY (invno)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS invoice_payment (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    invno BIGINT NOT NULL,
    Amount DECIMAL(12,2) NOT NULL DEFAULT 0,
    PayTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (invno)
) DEFAULT CHARSET = utf8mb4;
