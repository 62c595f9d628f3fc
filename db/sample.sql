-- Sample rows for tries: one NSDL and one CDSL broker for the default manager '', and user U1's
-- authorised CDSL transactions. The CDSL key CdslBrokerKey#16 is stored encrypted with "<ENCRYPTION_KEY>".
USE WebAdmin;
INSERT IGNORE INTO tbl_WAEDISDetails VALUES
    ('NSDLBR01', 'Sample Broker Ltd', 'NSDL', '', 'http://127.0.0.1:8080/EDISRevokeRequest.aspx', 'NSE', 'IN300214', ''),
    ('CDSLBR01', 'Sample Broker Ltd', 'CDSL', '', 'http://127.0.0.1:8080/EDISRevokeRequest.aspx', 'BSE', '12081600',
     'IWeeTcTtlm3hYvvXM7Ayru09zGzF7QpN7Dl+uWFeq+pamSDW3ZGP02MabtbuHiel');
INSERT IGNORE INTO tbl_WAEDISAuthorisedTxn VALUES
    ('1208160000000101', 'CDSLTXN0000101', 'U1', 'HO', 'CDSL', 'INE012A01025'),
    ('1208160000000102', 'CDSLTXN0000102', 'U1', 'HO', 'CDSL', 'INE836A01035');
