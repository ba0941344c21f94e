-- EPiServer Mail 4.3.0.0, Community integration (MariaDB): the user attribute that marks a subscriber.
REPLACE INTO tblInstallSetting (Name, Value) VALUES ('episervermail_sc_attribute', '$SUBSCRIBER_ATTRIBUTE_NAME$');
