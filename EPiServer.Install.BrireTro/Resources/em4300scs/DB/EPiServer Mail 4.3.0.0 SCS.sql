-- EPiServer Mail 4.3.0.0, Community Search integration (MariaDB).
REPLACE INTO tblInstallSetting (Name, Value) VALUES ('episervermail_scs_version', '4.3.0.0');
