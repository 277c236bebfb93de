-- Run once as MariaDB's root: the database and user of the host example and the tests.
CREATE DATABASE IF NOT EXISTS logs;
CREATE USER IF NOT EXISTS 'logview'@'localhost' IDENTIFIED BY 'logview';
CREATE USER IF NOT EXISTS 'logview'@'127.0.0.1' IDENTIFIED BY 'logview';
GRANT ALL PRIVILEGES ON logs.* TO 'logview'@'localhost';
GRANT ALL PRIVILEGES ON logs.* TO 'logview'@'127.0.0.1';
FLUSH PRIVILEGES;
