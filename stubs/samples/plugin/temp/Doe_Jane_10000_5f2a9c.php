<?xml version="1.0" encoding="UTF-8"?>
<Placeholders>
  <Details>
    <FirstName>Jane</FirstName>
    <LastName>Doe</LastName>
    <DOB>1980-03-05</DOB>
    <GPName>Byrne</GPName>
  </Details>
</Placeholders>
