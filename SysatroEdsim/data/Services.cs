<?xml version="1.0" encoding="utf-8"?>
<!-- An XML file despite its name: assemblies the code editors know, as <Reference Include="folder/"><Name/></Reference>,
     each child naming folder/dll/Name.dll. -->
<Services>
  <Reference Include="" />
</Services>
