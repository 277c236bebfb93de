-- The test table of the host example: an INT key that the database counts up, and the columns a
-- log4net AdoNetAppender or an NLog database target writes.
CREATE TABLE IF NOT EXISTS Log (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Date DATETIME NOT NULL,
    Level VARCHAR(50) NULL,
    Thread VARCHAR(255) NULL,
    Logger VARCHAR(255) NULL,
    Message TEXT NULL,
    Exception TEXT NULL
);
