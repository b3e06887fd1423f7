<?xml version="1.0" encoding="utf-8"?>
<package>
	<metadata>
		<id>samplepackage10001-menu</id>
		<version>1.0.0</version>
	</metadata>
</package>
